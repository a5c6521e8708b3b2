using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using FC;

/// <summary>
/// Plays winning symbol animations on extra cameras that look at copies placed off screen, so each
/// copy renders behind its reel mask.
/// </summary>
public class OffScreenCameras : MonoBehaviour {
	/// <summary>
	/// Reels-camera depth sits above symbols-camera depth; each symbol adds its own depth offset on
	/// top.
	/// </summary>
	private const float _REELS_CAMERA_DEPTH = 3.5f;
	private const float _SYMBOLS_CAMERA_DEPTH = 3f;
	
	public tk2dCamera _cameraPrefab;
	public Transform _animationsRoot;
	public List<SymbolPos> _positions = new List<SymbolPos>();
	[HideInInspector]
	public float _zoomFactor = 1.0f;
	[HideInInspector]
	public Vector3 _camOffset = Vector3.zero;
	private SlotMachine _slotMachine;
	/// <summary>
	/// Set in Awake; the last instance to wake wins.
	/// </summary>
	public static OffScreenCameras instance; // singleton.
	private List<CameraEntry> _cameras = new List<CameraEntry>();
	private List<SymbolEntry> _animations = new List<SymbolEntry>();
	private int _offScreenCameraId = 0;
	protected float _defaultDepth;
	
	[System.Serializable]
	public class CameraEntry {
		public tk2dCamera _camera;
		public Camera _unityCamera; // The camera component of the containing gameobject.
		public Transform _t; // transform of the camera object.
		public ReelSymbol _symbol; // symbol using the camera.
		public int _id; // unique camera instance id.
	}
	
	[System.Serializable]
	public class SymbolEntry {
		public SymbolValue _symbolValue; // The value of the symbol this animation belongs to.
		public SymbolAnimation _animation; // The animation object.
		public FrameAnimation _frameAnimation; // The animation of the frame that surrounds the symbol.
		public AnimationSource _source; // The source where the animation comes from.
		public int _tallSymbolHeight;
	}
	
	[System.Serializable]
	public class SymbolPos {
		public Transform _pos;
		public Transform _reelsHolderT;
		public bool _busy;
	}
	
	// Animation source list.
	public enum AnimationSource {
		Normal, // data from normal animations.
		Expanding, // data from expanding symbols.
		Special // data from special conditions.
	}
	
	private Color _paylineColor {
		get {
			return (_slotMachine._themeConfig._useCustomPaylinesColor) ? _slotMachine._themeConfig._customPaylinesColor : Color.white;
		}
	}
	
	void Awake() {
		instance = this;
	}

	
	/// <summary>
	/// Returns -1 when the camera was not spawned here.
	/// </summary>
	public int GetOffscreenCameraId(Camera cam) {
		for (int i = 0, count = _cameras.Count; i < count; i++) {
			CameraEntry ce = _cameras[i];
			if (ce._unityCamera == cam) {
				return ce._id;
			}
		}
		return -1;
	}
	
	// Play the animation for a symbol.
	public void PlayAnimation(ReelSymbol reelSymbol, AnimationSource source = AnimationSource.Normal, PaylineController.PaylineAnimationState state = null, SymbolAnimation customAnim = null) {
		// Get the camera setup for this rel symbol.
		if (_slotMachine == null) {
			_slotMachine = SlotMachine.instance;
		}
		CameraEntry ce = null;
		for (int i = 0, count = _cameras.Count; i < count; i++) {
			CameraEntry c = _cameras[i];
			if (c._symbol == reelSymbol) {
				ce = c;
				break;
			}
		}
		
		// Is this a new symbol?
		if (ce == null) {
			// Instantiate a new camera.
			tk2dCamera newCamera = Instantiate(_cameraPrefab) as tk2dCamera;
			// Create new entry.
			ce = new CameraEntry();
			_cameras.Add(ce);
			// Set data.
			ce._camera = newCamera;
			ce._unityCamera = newCamera.GetComponent<Camera>();
			// Overwritten by every new camera, so it holds the prefab depth before any depth
			// override.
			_defaultDepth = ce._unityCamera.depth;
			ce._symbol = reelSymbol;
			ce._t = newCamera.transform;
			ce._t.parent = _animationsRoot;
			// Set custo zoom factor for cameras.
			ce._camera.ZoomFactor = _zoomFactor;
			
			// Increase the counter for offscreen camera ids.
			_offScreenCameraId++;
		} else {
			// Reactivate a disabled camera.
			ce._camera.gameObject.SetActive(true);
		}
		
		// Check if we got an animation.
		SymbolEntry se = null;
		foreach (SymbolEntry symbolEntry in _animations) {
			if (symbolEntry._symbolValue == reelSymbol._SymbolValue && symbolEntry._source == source) {
				// A non-tall symbol matches any cached height; a tall one must match its exact
				// height, so different heights get separate animations.
				if (reelSymbol._TallSymbolHeight < 1 || symbolEntry._tallSymbolHeight == reelSymbol._TallSymbolHeight) {
					se = symbolEntry;
					break;
				}
			}
		}
		
		if (se == null) {
			// Instantiate a new animation.
			SymbolAnimation anim = null;
			
			if (customAnim == null) {
				switch (source) {
					case AnimationSource.Normal:
					case AnimationSource.Special:
						anim = reelSymbol._SpriteData.GetAnimationPrefab(-1);
						break;
					case AnimationSource.Expanding:
						anim = reelSymbol._SpriteData._expandingSymbolAnimation;
						break;
				}
			} else {
				// Custom animation specified, recursive set the layer to offscreen symbols.
				customAnim.gameObject.layer = LayerMask.NameToLayer(Layers.offScreenSymbols);
				foreach (Transform t in customAnim.gameObject.GetComponentsInChildren<Transform>(true)) {
					t.gameObject.layer = customAnim.gameObject.layer;
				}
				
				anim = customAnim;
			}
			
			if (anim == null) {
				FC.Debug.LogError("No animation associated with symbol: " + reelSymbol._SymbolValue);
				return;
			}
			
			if (reelSymbol._TallSymbolHeight > 0) {
				if (reelSymbol._SpriteData._dynamicHeightTallSymbols != null && reelSymbol._SpriteData._dynamicHeightTallSymbols.Length > 0) {
					// Height N picks entry N-1; a height above the array length throws.
					anim = reelSymbol._SpriteData._dynamicHeightTallSymbols[reelSymbol._TallSymbolHeight - 1];
				}
			}
			
			// Instantiate the animation prefab.
			SymbolAnimation newAnim = Instantiate(anim) as SymbolAnimation;
			newAnim._t.parent = _animationsRoot;
			
			// Set mask flag in child animations.
			SkeletonRenderer[] spineanims = newAnim.GetComponentsInChildren<SkeletonRenderer>(true);
			foreach (SkeletonRenderer paf in spineanims) {
				if (paf.useMaskMaterial) {
					// Masked Spine renderers need the callback to draw inside the mask.
					paf.runOnRenderMaskedObjectCallback = true;
				}
			}
			
			// Instantiate the frame animation.
			FrameAnimation frameAnim = null;
			// A _TallPos of -1 marks a regular symbol and uses the plain frame; expanding symbols
			// always take the tall frame.
			FrameAnimation prefab = ((reelSymbol._TallPos == -1) ? _slotMachine._themeConfig._fxSymbolFramePrefab : _slotMachine._themeConfig._fxTallSymbolFramePrefab);
			if (source == AnimationSource.Expanding) {
				prefab = _slotMachine._themeConfig._fxTallSymbolFramePrefab;
			}
			
			// No symbol frame for scatter, since they're too big when they're stacked
			if(prefab != null && reelSymbol._SymbolValue != SymbolValue.Hi_Scatter) {
				frameAnim = Instantiate(prefab) as FrameAnimation;
				frameAnim.transform.parent = newAnim._t;
				// Z of -150 puts the frame in front of the symbol animation.
				frameAnim.transform.localPosition = new Vector3(0, 0, -150);
				frameAnim.transform.localScale = Vector3.one;
				// Set color if needed.
				ColorableObject v = frameAnim.GetComponent<ColorableObject>();
				if (v != null) {
					v._color = _paylineColor;
				}
			}
			// Search for the first position that's not in use.
			SymbolPos pos = null;
			// Positions are claimed first-free and released only by CleanAnimations, so the list
			// must hold as many entries as animations alive at once.
			foreach (SymbolPos p in _positions) {
				if (!p._busy) {
					// Mark it and set the global position of the animation using it.
					p._busy = true;
					pos = p;
					
					// Avoid null reference exception by instantiating an empty GameObject.
					if (p._reelsHolderT == null) {
						GameObject a = new GameObject();
						p._reelsHolderT = a.transform;
					}
					
					p._reelsHolderT.parent = _animationsRoot;
					p._reelsHolderT.localScale = _slotMachine._reelsHolder.localScale;
					
					p._reelsHolderT.localPosition = p._pos.localPosition;
					break;
				}
			}
			
			// Make sure we got a position.
			if (pos == null) {
				// Only logged; execution continues and the next line throws on a null pos.
				FC.Debug.LogError("Add symbol animation position to list.");
			}
			
			// Update animation transforms.
			newAnim._t.parent = pos._reelsHolderT;
			newAnim._t.localPosition = Vector3.zero;
			newAnim._t.localScale = Vector3.one;
			
			if (source == AnimationSource.Special) {
				newAnim.PlaySpecialAnimation();
			} else {
				newAnim.Play(state);
			}
			
			// Create animation entry.
			se = new SymbolEntry();
			se._symbolValue =  reelSymbol._SymbolValue;
			se._animation = newAnim;
			se._frameAnimation = frameAnim;
			se._source = source;
			if (reelSymbol._TallSymbolHeight > 0) {
				se._tallSymbolHeight = reelSymbol._TallSymbolHeight;
			}
			_animations.Add(se);
		} else {
			se._animation.gameObject.SetActive(true);
			
			bool bl = true;
			// Animations that do not rewind on each pulse restart only on pulse 0 and keep playing
			// through later pulses.
			if (!se._animation._rewindOnEachPulse && state != null) {
				// Play at pulse 0 or bigger.
				if (state._pulseNumber == 0) {
					bl = true;
				} else {
					bl = false;
				}
			}
			
			if (bl) {
				se._animation.Rewind();
				se._animation.Play(state);
			}
			
			// Frame animation.
			if (se._frameAnimation != null) {
				se._frameAnimation.Restart();
			}
		}
		
		ReelsConfig.Reel reelConfig = _slotMachine._model._reelsConfig._Reels[reelSymbol._ReelId];
		if (reelSymbol._AttachedTallSymbol != null) {
			// Tall symbol. Check location.
			int upper = reelSymbol._SymbolVisibleId - (reelSymbol._TallSymbolHeight - 1) + reelSymbol._TallPos;
			int lower = reelSymbol._SymbolVisibleId + reelSymbol._TallPos;
			if (upper >= 0 && lower < reelConfig._NumSymbolsVisible) {
				se._animation._usedCamera = SymbolAnimation.UsedCamera.Reels;
			} else {
				se._animation._usedCamera = SymbolAnimation.UsedCamera.Symbols;
			}
		} else {
			// Regular symbol.
			se._animation._usedCamera = SymbolAnimation.UsedCamera.Reels;
		}
		
		// Set the mask settings for the spawned camera.
		if (se._animation._mask != null) {
			// A masked animation takes the symbol's mask id, which GetOffscreenCameraId then
			// reports.
			ce._id = reelSymbol._UniqueMaskId;
		}
		// Set correct camera depth.
		ce._unityCamera.depth = (se._animation._usedCamera == SymbolAnimation.UsedCamera.Reels) ? _REELS_CAMERA_DEPTH + reelSymbol._SpriteData._offscreenCameraDepthOffset : _SYMBOLS_CAMERA_DEPTH + reelSymbol._SpriteData._offscreenCameraDepthOffset;
		
		// Determine the position of the animation behind the mask.
		Vector3 offset;
		Transform buildUpZone;
		if (reelSymbol._AttachedTallSymbol == null) {
			buildUpZone = reelSymbol._SymbolRoot;
		} else {
			buildUpZone = reelSymbol._AttachedTallSymbol.transform;
		}

		// Negating the on-screen position lets the camera, placed relative to the off-screen copy,
		// line up with where the symbol sits on the reels.
		offset = new Vector3(-buildUpZone.position.x, -buildUpZone.position.y, 0f);

		Transform midSymbol = null;
		if (source == AnimationSource.Expanding) {
			// Always use middle visible symbol to offset expanding symbol animations.
			ReelSymbol[] reelVisualSymbols = ReelManagerView.instance.GetSymbols(reelSymbol._ReelId);
			// Expanding animations take their x from the symbol and their y from the middle
			// visible row, e.g. row 1 of 3.
			midSymbol = reelVisualSymbols[reelConfig._NumSymbolsVisible / 2]._SymbolRoot;
			offset = new Vector3(-reelSymbol._SymbolRoot.position.x, -midSymbol.position.y, 0);
		}
		
		// Relocate the camera.
		ce._t.position = se._animation.transform.position + new Vector3(0, 0, -1750) + offset + _camOffset;
		
		// Custom script to compensate for reels holder scaling.
		OffScreenCameraUpdatePosition upt = ce._t.GetComponent<OffScreenCameraUpdatePosition>();
		// The helper keeps the camera aligned while the reels holder scales; it is removed when
		// the holder does not animate.
		if (SlotMachine.instance._themeConfig._reelsHolderAnimates) {
			if (upt == null) {
				upt = ce._t.gameObject.AddComponent<OffScreenCameraUpdatePosition>();
			}
			upt._offScreenSymbol = se._animation.transform.position;
			upt._cameraOffset = _camOffset;
			upt._midSymbol = midSymbol;
			upt._symbol = buildUpZone;
		} else {
			if (upt != null) {
				Object.Destroy(upt);
			}
		}
	}
	
	// Pause animation, after it has been completed but before it's been removed.
	// Pausing stops rendering.
	public void PauseAnimation(ReelSymbol reelSymbol) {
		foreach (CameraEntry ce in _cameras) {
			if (ce._symbol == reelSymbol) {
				ce._camera.gameObject.SetActive(false);
			}
		}
	}
	
	// Reset values once a spin is issued.
	public void ResetForSpin() {
		foreach (CameraEntry ce in _cameras) {
			if (ce._camera != null && ce._camera.gameObject != null)
				ce._camera.gameObject.SetActive(false);
		}
		foreach (SymbolEntry se in _animations) {
			if (se._frameAnimation != null) {
				se._frameAnimation.Stop();
			}
			if (se._animation != null)
				se._animation.gameObject.SetActive(false);
		}
	}
	
	// Destroy all spawned animations.
	public void CleanAnimations() {
		foreach (SymbolEntry se in _animations) {
			Destroy(se._animation.gameObject);
		}
		_animations.Clear();
		
		// Clear the busy status.
		foreach (SymbolPos p in _positions) {
			p._busy = false;
		}
	}
}

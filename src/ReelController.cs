/*
 * Drives one column of a slot machine. It holds a ring of ReelSymbol objects, scrolls them by a
 * float offset, and recycles the symbol leaving one end to the other end with new sprite data from
 * the shared symbol collection model. Spin and mouse drags change ReelPosition, whose setter
 * records the direction and cycles and lays out the symbols. Init must run before OnMachineLoad,
 * because the config properties index _config._Reels by _reelId. A drag keeps SlotMachine's
 * _spinLockout raised until it either starts a spin or snaps back.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ReelController : MonoBehaviour
{
	public Vector3[] _symbolPositions;
	public Vector3[] _allSymbolPositions;

	[SerializeField]
	protected Transform _symbolRoot;
	[SerializeField]
    protected List<ReelSpinVFXConfiguration> _defaultVfx;
	[SerializeField]
	protected float _reelEditMod = 1f;
	[SerializeField]
	protected GameObject _anticipationEffect;
	[SerializeField]
	protected bool _maskIncludesPadding = false;
	[SerializeField]
	protected bool _perSymbolUpdate = true;

	public ReelSymbol[] _symbols { get; private set; }
	public ReelSymbol[] _symbolsVisible { get; private set; }
	protected ReelSymbol _symbolPrefab;
	protected event Action<int> _reelHasStopped;
	public event Action<int, ReelSymbol, SymbolSpriteData> _onCycleSymbol;
	protected bool _reelEditEnabled = false;
	protected bool _draggingForReelEdit = false;

	protected SymbolCollectionManagerModel __scmm;
	/// <summary>
	/// Looked up from Brain on first use and cached, so Brain's slot machine model must exist by
	/// then.
	/// </summary>
	protected SymbolCollectionManagerModel _scmm
	{
		get
		{
			return (__scmm ?? (__scmm = Brain.instance._slotMachineModel._symbolCollectionManagerModel));
		}
	}

	/// <summary>
	/// Set by CycleSymbol whenever a symbol wraps; UpdateMouse treats that as enough drag to start
	/// a spin.
	/// </summary>
	protected bool _doDragForSpin = false;
	protected bool _draggingForSpin = false;
	protected float _dragDistanceForSpin = 0;
	protected Vector3 _prevMousePos;

	protected float _reelDistance = 0f;
	protected float _prevReelDistance = 0f;
	protected float _reelSpeed = 0f;
	protected bool _isLocked = false;

	protected int _reelId;
	protected float _symbolDistance;
	protected float _symbolDistanceHalf;
	protected float _reelWidth;

	protected ReelSymbol _lastSymbol;

	protected ReelsConfig _config;

    protected int _dirMod = 1;
	/// <summary>
	/// True when ReelPosition last moved upward (_dirMod 1); it picks which end CycleSymbol
	/// recycles and the backwards flag passed to the model.
	/// </summary>
	protected bool _IsSpinningBackwards { get { return _dirMod > 0; } }
	protected float _reelPosition;
	/// <summary>
	/// The setter derives _dirMod from the sign of the change (zero counts as 1), then cycles and
	/// repositions symbols at once. CycleSymbol and ReelHasStopped write _reelPosition directly to
	/// avoid this.
	/// </summary>
	protected float ReelPosition
	{
		get
		{
			return _reelPosition;
		}
		private set
		{
			_dirMod = (value - _reelPosition) < 0 ? -1 : 1;
			_reelPosition = value;
			UpdateReelPosition();
		}
	}

	#region ReelsConfig
	protected int _numSymbolsVisible { get { return _config._Reels[_reelId]._NumSymbolsVisible; } }
	protected int _extraSymbolsTop { get { return _config._Reels[_reelId]._ExtraSymbolsTop; } }
	protected int _extraSymbolsBot { get { return _config._Reels[_reelId]._ExtraSymbolsBot; } }
	protected int _numTotalSymbols { get { return _config._Reels[_reelId]._NumTotalSymbols; } }
	protected float _centerOffset { get { return _config._Reels[_reelId]._CenterOffset; } }
	#endregion ReelsConfig

	protected virtual void Start()
	{
		SlotMachine.instance.OnResetForSpin += OnResetForSpin;
	}

	protected virtual void OnDestroy()
	{
		SlotMachine.instance.OnResetForSpin -= OnResetForSpin;
	}

	protected virtual void OnResetForSpin()
	{

	}

	private void ResetReel()
	{
		_reelDistance = 0f;
		_prevReelDistance = 0f;
		_reelSpeed = 0f;
		_reelPosition = 0f;
	}

	public void AddReelStoppedCallback(Action<int> cb)
	{
		_reelHasStopped += cb;
	}

	public void RemoveReelStoppedCallback(Action<int> cb)
	{
		_reelHasStopped -= cb;
	}

	public void SetReelEdit(bool enable)
	{
		_reelEditEnabled = enable;
	}

	/// <summary>
	/// Edit mode starts a drag on any press; otherwise a drag-to-spin starts only when none is
	/// running and the machine is idle.
	/// </summary>
	private void OnMouseDown()
	{
		if (_reelEditEnabled) {
			_draggingForReelEdit = true;
			_prevMousePos = Input.mousePosition;
			StartCoroutine(UpdateMouse());
			SlotMachine.instance.ResetSymbolsAndPaylineForSpin();
		}
		else if (!_draggingForSpin && !SlotMachine.instance._isSpinning) {
			_draggingForSpin = true;
			_doDragForSpin = false;
			_prevMousePos = Input.mousePosition;
			_dragDistanceForSpin = 0f;
			StartCoroutine(UpdateMouse());
		}
	}

	/// <summary>
	/// A drag that already became a spin has cleared _draggingForSpin, so FinishDrag is skipped and
	/// the lockout is not lowered twice.
	/// </summary>
	private void OnMouseUp()
	{
		_draggingForReelEdit = false;
		if (_reelEditEnabled) {
			FinishDrag();
		}
		else if(_draggingForSpin) {
			_draggingForSpin = false;
			FinishDrag();
		}
	}

	/// <summary>
	/// Snaps the offset to the nearest symbol boundary with an overshooting 0.3 s tween, then
	/// zeroes it and lowers the lockout raised by UpdateMouse.
	/// </summary>
	protected virtual void FinishDrag()
	{
		var res = ReelPosition % _symbolDistance;
		var newPos = Mathf.Round(res / _symbolDistance) * _symbolDistance;
		// This is the remaining move in symbol units. With _symbolDistance 100 and ReelPosition
		// 30, res is 30, newPos is 0 and changeModifier is -0.3. The tween's summed Spin calls
		// then lower ReelPosition by 30 to land on 0.
		var changeModifier = (newPos - res) / _symbolDistance;
		float prevSpin = 0f;
		DOTween.To((() => 0f),
			(x) => {
				Spin(-(x - prevSpin));
				prevSpin = x;
			},
			changeModifier, .3f).SetEase(Ease.OutBack)
		.OnComplete(() => {
			ReelPosition = 0f;
			if(_reelEditEnabled) {
				_scmm.SaveReelPositions();
			}
			SlotMachine.instance._spinLockout--;
		});
	}

	/// <summary>
	/// Runs once per frame while a drag flag is set. The lockout increment here is matched by
	/// FinishDrag or by the spin hand-off below.
	/// </summary>
	private IEnumerator UpdateMouse()
	{
		SlotMachine.instance._spinLockout++;

		while (_draggingForSpin || _draggingForReelEdit){

			Vector3 mousePos = Input.mousePosition;

			// This is the vertical mouse movement since the last frame, scaled by _reelEditMod.
			// Spin(-distance / _symbolDistance) then moves ReelPosition by exactly this amount.
			float distance = (mousePos.y - _prevMousePos.y) * _reelEditMod;
			
			if (!SlotMachine.instance.IsSpinningOrEndOfSpin)
				Spin(-distance / _symbolDistance);

			if (_draggingForSpin) {
				_dragDistanceForSpin += Mathf.Abs(distance);
				var reelPos = Mathf.Abs(ReelPosition);
				// Thresholds are fractions of half a symbol. With _symbolDistance 100, the board
				// resets once the offset reaches 2.5, and a spin starts at 30 or as soon as any
				// symbol has cycled.
				if(_doDragForSpin || reelPos >= _symbolDistanceHalf * 0.05f)
					SlotMachine.instance.ResetSymbolsAndPaylineForSpin();
				// && binds tighter than ||, so the accumulated-drag test applies only while the
				// machine is handling end of spin.
				if(_doDragForSpin || reelPos >= _symbolDistanceHalf * 0.6f || SlotMachine.instance._isHandlingEndOfSpin && _dragDistanceForSpin >= _symbolDistanceHalf * 0.6f) {
					_draggingForSpin = false;
					SlotMachine.instance._spinLockout--;
					ReelPosition = ReelPosition > 0 ? 1 : -1;
					Brain.instance._slotMachine._uiManagerSlotMachine.Handle_spinButtonButtonDownEventInternal(false);
					yield break;
				}
			}

			_prevMousePos = mousePos;
			yield return 1;
		}		
	}

	public virtual void SetReelBackground( Texture texture, Vector2 scale, Vector2 offset )
	{
	}

	protected virtual ReelSymbol SetupSymbol(SymbolSpriteData data, SlotMachineThemeConfig themeConfig)
	{
		var newSymbol = Instantiate(_symbolPrefab);
		newSymbol.Init(_reelId, _symbolRoot, themeConfig._SymbolSize.x, themeConfig._SymbolSize.y);
		newSymbol.SetSpriteData(data, null);
		_lastSymbol = newSymbol;

		return newSymbol;
	}

	public virtual void OnMachineDisable()
	{
		if (_symbols != null) {
			for (int i = 0, symbolCount = _symbols.Length; i < symbolCount; i++) {
				if (_symbols[i] != null)
					Destroy(_symbols[i].gameObject);
			}
			_symbols = null;
		}
		ResetReel();
	}

	public virtual void ResetMask()
	{
	}

	/// <summary>
	/// _config must be set before any config property is read, and the model's reel position before
	/// symbols pull sprites from it.
	/// </summary>
	public virtual void OnMachineLoad(SlotMachineThemeConfig themeConfig)
	{
		_config = themeConfig._reelsConfig;

		// Forces the not-backwards direction for the sprites fetched during setup.
		_dirMod = -1;

		_reelWidth = themeConfig._SymbolSize.x;
		_symbolDistance = themeConfig._SymbolSize.y;
		_symbolDistanceHalf = (_symbolDistance) / 2;

		// Starts the model at the configured strip start plus the symbol count, without the blank
		// check. It uses the per-reel start when one exists for this reel.
		if(themeConfig._usePerReelStripStart && themeConfig._perReelStripStart.Length > _reelId)
			SetPosition(themeConfig._perReelStripStart[_reelId] + _config._Reels[_reelId]._NumTotalSymbols, false);
		else
			SetPosition(themeConfig._reelStripStart + _config._Reels[_reelId]._NumTotalSymbols, false);

		_symbols = new ReelSymbol[_numTotalSymbols];
		_symbolsVisible = new ReelSymbol[_numSymbolsVisible];
		for (int i = _numTotalSymbols - 1; i >= 0; i--) {
			SetSymbolAtIndex(i, SetupSymbol(GetNextSprite(), themeConfig));
		}

		UpdateReelPosition();

		_symbolsVisible = _symbols.Skip(_extraSymbolsTop).Take(_numSymbolsVisible).ToArray();
		_allSymbolPositions = _symbols.Select(s => s.transform.position).ToArray();
		_symbolPositions = _allSymbolPositions.Skip(_extraSymbolsTop).Take(_numSymbolsVisible).ToArray();
		SetReelEdit(SlotMachine.instance._editReelMode);
	}

	public virtual void Init(int id, ReelsConfig reelsConfig, Transform parent, float reelWidth, float reelPadding)
	{
		_reelId = id;
		_symbolPrefab = reelsConfig._SymbolPrefab;
		name = "ReelController - reel " + _reelId;
		transform.SetParent(parent, false);
		// NumReels / 2 is integer division. With 5 reels, reel 0 sits two steps left and reel 2 at
		// centre; with 4 reels the steps run from -2 to 1.
		transform.localPosition = new Vector3((_reelId - reelsConfig._NumReels / 2) * (reelWidth + reelPadding), 0f, 0f)
			+ reelsConfig._ReelsOffset;
	}

	/// <summary>
	/// Cycles as often as needed, so one large jump wraps several symbols. It then places every
	/// symbol relative to _centerOffset.
	/// </summary>
	protected void UpdateReelPosition()
	{
		while (ShouldCycleSymbol())
		{
			CycleSymbol(GetNextSprite());
		}

		for (int i = 0; i < _symbols.Length; i++) {
			UpdateSymbolPosition(_symbols[i], (i - _centerOffset));
		}
	}

	protected virtual void UpdateSymbolPosition(ReelSymbol symbol, float posMod)
	{

	}

	private void Update()
	{
		UpdateSpeed(Time.deltaTime);
	}

	public void UpdateSpeed(float deltaTime)
	{
		float distDiff = Mathf.Abs(_reelDistance - _prevReelDistance);
		_reelSpeed = distDiff / deltaTime;
		_prevReelDistance = _reelDistance;
	}

	private SymbolSpriteData GetNextSprite()
	{
		SymbolSpriteData data = _scmm.GetNextSymbolSpriteIdSlotDesigner(_reelId, backwards: _IsSpinningBackwards);
		return data;
	}

	private bool ShouldCycleSymbol()
	{
		// Each test fires once the offset passes half a symbol in its direction. With
		// _symbolDistance 100, backwards cycles above 50 and forward cycles below -50.
		return (_IsSpinningBackwards && ReelPosition + _symbolDistanceHalf > _symbolDistance) || (!_IsSpinningBackwards && ReelPosition - _symbolDistanceHalf < -_symbolDistance);
	}

    protected void SetSymbolAtIndex(int index, ReelSymbol symbol)
	{
		_symbols[index] = symbol;
		var visualIndex = (index - _extraSymbolsTop);
		if (IsSymbolAtIndexVisible(index)) {
			_symbolsVisible[visualIndex] = symbol;
		}
		symbol.UpdateSymbolIds(index, visualIndex);
	}

    /// <summary>
    /// Rotates the ring by one slot, reuses the symbol pushed off the end with new data, and
    /// returns it.
    /// </summary>
    protected virtual ReelSymbol CycleSymbol(SymbolSpriteData data, ReelSpinVFXConfiguration vfx = null)
	{
		_doDragForSpin = true;
		// Shifts the offset one symbol against the motion, so with _symbolDistance 100 an offset
		// of 60 becomes -40. This lets UpdateReelPosition's loop end once the offset is back
		// within half a symbol.
		_reelPosition -= _symbolDistance * _dirMod;
		ReelSymbol returnSymbol = null;
		// Forward (offset decreasing), the last symbol wraps to index 0 and the others move up one
		// index. Backwards, the first symbol wraps to the end.
		if (!_IsSpinningBackwards)
		{
			returnSymbol = _symbols[_numTotalSymbols - 1];
			for (int i = _numTotalSymbols - 1; i > 0; i--)
			{
				SetSymbolAtIndex(i, _symbols[i - 1]);
			}
			SetSymbolAtIndex(0, returnSymbol);
		}
		else
		{
			returnSymbol = _symbols[0];
			for (int i = 0; i < _numTotalSymbols - 1; i++)
			{
				SetSymbolAtIndex(i, _symbols[i + 1]);
			}
			SetSymbolAtIndex(_numTotalSymbols - 1, returnSymbol);
		}

		returnSymbol.ClearData();
		returnSymbol.SetSpriteData(data, null);

		_onCycleSymbol?.Invoke(_reelId, returnSymbol, data);

		return returnSymbol;
	}

	protected bool IsSymbolAtIndexVisible(int index)
	{
		return index >= _extraSymbolsTop && index < (_extraSymbolsTop + _numSymbolsVisible);
	}

	public void UpdateReelLock()
	{
		_isLocked = _scmm._lockedReels[_reelId];
	}

    protected virtual void UpdateReelBackground(float distance)
	{
	}

	public void Spin(float distance)
	{
		ReelPosition -= distance * _symbolDistance;
		_reelDistance += distance;
		UpdateReelBackground(distance * _symbolDistance);
	}

	public bool Cut(int symbolsUntilEnd, int overridePos = -1)
	{
		return _scmm.SetOrderedReelPos(_reelId, symbolsUntilEnd, true, overridePos);
	}

	public void SetPosition(int position)
	{
		SetPosition(position, _scmm._usingBlankSymbols);
	}

	public void SetPosition(int position, bool checkBlank)
	{
		_scmm.SetReelPos(_reelId, position, checkBlank);
	}

	public virtual void ReelHasStopped()
	{
		for (int i = 0, symbolCount = _symbols.Length; i < symbolCount; i++) {
			var visual = IsSymbolAtIndexVisible(i);
			_symbols[i].OnSymbolStopped(visual);
		}
		// Keeps only the sub-symbol remainder, written to the field so no cycling runs.
		_reelPosition %= _symbolDistance;
		UpdateReelLock();
		_reelHasStopped?.Invoke(_reelId);
	}

	public virtual void ReelHasStarted()
	{
	}

	public bool IsLocked()
	{
		return _isLocked;
	}

	public int GetCurrentReelIndex()
	{
		return _scmm.GetCurrentReelIndex(_reelId);
	}

	public int GetLengthOfReel()
	{
		return _scmm.GetReelLength(_reelId);
	}

	public int GetFinalReelIndex()
	{
		return _scmm._lastFinalBoardPositions[_reelId];
	}

    public virtual void SetReelVFX(List<ReelSpinVFXConfiguration> vfx)
    {
    }
}

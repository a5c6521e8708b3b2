/*
 * Draws winning paylines as Vectrosity lines over the reels, with a particle effect riding the
 * line's head, scatter highlights, and symbol flashing for 3D reels. For in-a-row wins, the
 * overrides either blink a static line with a shadow or animate a line whose head and tail run as
 * two coroutines over one shared VectorLine. Every line is made through CreateVectorLine and kept
 * in _vectorLines, and every particle effect is kept in _paylineParticles, so Show/HidePayline can
 * toggle them and CleanUp can destroy them on disable or destroy. The field _3dCor holds the
 * running 3D flash coroutine and is nulled when the flash finishes, which is the signal that
 * waiting coroutines poll.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Vectrosity;

public class PaylineVectrosity : PaylineController
{
	/// <summary>
	/// Multiplier applied after the emission rate is split among live effects; at 1 it leaves the
	/// split unchanged.
	/// </summary>
	public const float _particleEmitCountScale = 1f;

    private const int NUM_HIGHLIGHTS = 5;

    public bool _showImmediately;
	public bool _invisible;
    public bool _3dReels;
    public bool _3dScene;
	public bool _hideVectorLine;

    public bool ParticleFXOnTrail;

    public float _smoothLineTuningValue = 5f;
    public float _smoothTailTuningValue = 5f;
	public float _darkColorTuningValue = 0.5f;
	public float _tailDelay = 1.5f;

    public LineSettings Settings;

    protected List<VectorLine> _vectorLines = new List<VectorLine>();

    public float _paylineParticlesZ = 210f;
	public float _paylineParticlesTrailLifetime = 0.65f;
    public PaylineFx _paylineParticlesPrefab;
	public Texture _paylineTexture;
    
    private List<PaylineFx> _paylineParticles = new List<PaylineFx>();
    /// <summary>
    /// Line width in pixels, set in Awake from the screen width; this default applies only if
    /// Awake's enabled branch does not run.
    /// </summary>
    private float _realPaylineWidthPixels = 10f;

	public Transform _scatterHighlightPrefab;
	private List<Transform> _scatterHighlights = new List<Transform>();

    /// <summary>
    /// Shared by ShowScatterPaylineCor, AnimatePaylineTail and Animated3D; starting a new flash
    /// overwrites it, and Animated3D sets it to null when it finishes.
    /// </summary>
    private System.Collections.IEnumerator _3dCor;
	
	#region MonoBehaviour
	
    protected override void Awake()
    {
        base.Awake();
        
		// Only an enabled component takes over the singleton, and it destroys the game object of
		// any previous instance.
		if (enabled)
		{
			if (instance != null)
			{
				Destroy(instance.gameObject);
			}

			instance = this;

            // Width scales with screen width against a 1200-pixel reference, floored at a factor
            // of 0.25: 2400 px doubles _PAYLINE_WIDTH, while 200 px gives 0.25 rather than 0.167.
            _realPaylineWidthPixels = _PAYLINE_WIDTH * Math.Max(0.25f, Screen.width / 1200f);
            
            _originalZ = _t.localPosition.z;
		}
    }
	
	void OnDestroy()
	{
		CleanUp();
	}
	
	void OnDisable()
	{
		CleanUp();
	}

	void CleanUp()
    {
        DestroyAllVectorLines();
		DestroyScatterHighlights();
    }
    
    #endregion

    #region Payline

    protected override void ShowPayline()
    {
        base.ShowPayline();

        for (int i = 0; i < _vectorLines.Count; i++)
        {
            _vectorLines[i].active = true;
        }
    }

    protected override void HidePayline()
    {
        base.HidePayline();

        for (int i = 0; i < _vectorLines.Count; i++)
        {
            _vectorLines[i].active = false;
        }

        // Particles are destroyed rather than hidden, so only the lines come back on the next
        // show.
        DestroyAllParticles();
    }
    #endregion

    #region Payline - Active

    protected override void ShowInARowMatchPayline(PaylineSymbolPositions payline, bool firstItem, int index)
    {
        ShowPayline();
        
        // Immediate mode blinks a complete line; otherwise the line is drawn segment by segment
        // and then removed from its start.
        if (_showImmediately)
        {
            ShowPaylineImmediately(payline, index);
        }
        else
        {
            ShowPaylineOverTime(payline);
        }
    }

	protected override void ShowScatterMatchPayline(PaylineSymbolPositions payline)
	{
		StartCoroutine(ShowScatterPaylineCor(payline));
    }

	private IEnumerator ShowScatterPaylineCor(PaylineSymbolPositions payline)
    {
        if (_3dReels)
        {
            _3dCor = Animated3D(payline);
           StartCoroutine(_3dCor);
            while (_3dCor != null) yield return 1;
            if (_3dCor != null) 
			{
				StopCoroutine(_3dCor);
				_3dCor = null;
            }
        }
        else
        {
            if (_scatterHighlightPrefab == null) yield break;
            if (!SlotMachine.instance._themeConfig._highlightScatterPaylines)
            {
                yield break;
            }
            for (int i = 0; i < payline._positions.Length; i++)
            {
                Transform h = _scatterHighlightPrefab.InstantiateAsChild(transform);
                h.position = payline._positions[i];
                ColorableObject colorable = h.GetComponent<ColorableObject>();
                if (colorable != null)
                {
                    colorable._color = GetPaylineColor(payline);
                }
                if (SlotMachine.instance._themeConfig._scaleSymbolsBasedOnDistance)
                {
                    var zeroPos = SlotMachine.instance._reelsHolder.position.y;
                    // Highlights shrink vertically with distance from the reels holder: 220 units
                    // away gives (1100 - 220) / 1100 = 0.8, and 1100 away gives 0.
                    var scale = (1100f - Mathf.Abs(payline._positions[i].y - zeroPos)) / 1100f;
                    h.localScale = new Vector3(1, scale, 1);
                }
                _scatterHighlights.Add(h);
            }
			// Highlights stay for one payline animation period; then every listed highlight,
			// including ones from other scatter calls, is destroyed.
			yield return new WaitForSeconds(SlotMachine._paylineAnimTime);
			DestroyScatterHighlights();
		}
	}

    private void ShowPaylineOverTime(PaylineSymbolPositions payline)
    {
        Color c = GetPaylineColor(payline);
        VectorLine vectorLine;
        
        vectorLine = CreateVectorLine(c);
        
        // With _hideVectorLine the line is made fully transparent but is still animated, so the
        // particle head still travels its path.
        if (_hideVectorLine)
        {
            c.a = 0f;
            vectorLine.color = c;
        }

        // Both coroutines edit the same points3 list each frame: AnimatePayline extends the head,
        // and AnimatePaylineTail, after _tailDelay, removes points from the front.
        StartCoroutine(AnimatePayline(payline, vectorLine));
        StartCoroutine(AnimatePaylineTail(payline, vectorLine));
    }
	
    private IEnumerator Animated3D(PaylineSymbolPositions payline)
    {
        if (_3dReels)
        {
            var paylineSymbols = new List<ReelSymbol3D>();
			// Five waits of a ninth each take 5/9 of the animation time; the symbols flash off and
			// on three times and end on.
			var shortTime = SlotMachine._paylineAnimTime / 9f;
			// This iterates _paylineResult._count, so the payline must come from a PaylineResult
			// whose reel and symbol arrays have at least that many entries.
			for (int i = 0; i < payline._paylineResult._count; i++)
			{
				var symbol = ReelManagerView.instance.GetSymbols(payline._reelPositions[i], false)[payline._symbols[i]];
				paylineSymbols.Add(symbol as ReelSymbol3D);
			}
			paylineSymbols.ForEach(s => s.TurnOff(false));
			yield return new WaitForSeconds(shortTime);
			paylineSymbols.ForEach(s => s.TurnOn(false));
			yield return new WaitForSeconds(shortTime);
			paylineSymbols.ForEach(s => s.TurnOff(false));
			yield return new WaitForSeconds(shortTime);
			paylineSymbols.ForEach(s => s.TurnOn(false));
			yield return new WaitForSeconds(shortTime);
			paylineSymbols.ForEach(s => s.TurnOff(false));
			yield return new WaitForSeconds(shortTime);
			paylineSymbols.ForEach(s => s.TurnOn(false));
        }
        // Clearing the shared field is how waiting coroutines learn that the flash is over.
        _3dCor = null;
    }

    private IEnumerator AnimatePaylineTail(PaylineSymbolPositions payline, VectorLine vectorLine)
    {
		// The flash starts at once, while the tail waits _tailDelay before it starts shortening
		// the line.
		_3dCor = Animated3D(payline);
		StartCoroutine(_3dCor);
		yield return new WaitForSeconds(_tailDelay);

        PaylineFx fx = null;
        if (ParticleFXOnTrail)
        {
            fx = CreateParticles(payline._positions[0], GetPaylineColor(payline), _arePaylinesShown);
            Destroy(fx.gameObject, _paylineParticlesTrailLifetime);
        }

		float timer = 0f;
		int counter = 1;
        Vector3 angle = vectorLine.points3[counter] - vectorLine.points3[counter - 1];
		while (true)
        {
			// At a tuning value of 5, each segment takes about 0.2 seconds of frame time.
			timer += Time.deltaTime * _smoothTailTuningValue;
            
			if (timer >= 1f)
			{
				counter++;
				timer = 0f;
				
				// Stops after _NUM_REELS + 1 steps, which matches the reels plus the two end
				// anchors of an in-a-row position list.
				if (counter >= _NUM_REELS + 2)
				{
                    if (vectorLine.active)
					{
						vectorLine.Draw3D();
                    }
					break;
				}

                // Dropping the first point makes the old second point the new front; the next
                // angle spans the new first two points, or is zero when fewer than two remain.
                vectorLine.points3.RemoveAt(0);
                if (vectorLine.points3.Count >= 2)
                {
					angle = (vectorLine.points3[1] - vectorLine.points3[0]);	
                }
                else
                {
                    angle = Vector3.zero;
                }
			}

            if (counter - 1 < payline._positions.Length)
            {
                // The front point moves from payline position counter - 1 along angle by the
                // fraction timer, e.g. halfway when timer is 0.5.
                Vector3 pt = payline._positions[counter - 1] + (angle * timer);
    
                if (vectorLine.points3.Count == 0)
                {
                    vectorLine.points3.Add(pt);
                }
                else
                {
                    vectorLine.points3[0] = pt;
                }
            }

            if (ParticleFXOnTrail && fx != null)
            {
                // The prefab's emission rate is divided by the number of live payline effects, so
                // with 4 live effects each emits a quarter of it.
                fx._fx.emissionRate = (fx._emissionRate / _paylineParticles.Count) * _particleEmitCountScale;
                MoveParticlesTo(fx, vectorLine.points3[0]);
            }

            if (vectorLine.active)
			{
				vectorLine.Draw3D();
            }
            yield return 1;
		}
        
		DestroyVectorLine(vectorLine);

		while (_3dCor != null) yield return 1;
        if (_3dCor != null) 
		{
			StopCoroutine(_3dCor);
			_3dCor = null;
		}

        if (ParticleFXOnTrail)
        {
            DestroyParticles(fx);
        }
    }

    private IEnumerator AnimatePayline(PaylineSymbolPositions payline, VectorLine vectorLine)
    {
        // The effect's lifetime is _paylineParticlesTrailLifetime through a delayed destroy; once
        // that has run, Unity's null check on fx fails and the per-frame moves stop.
        PaylineFx fx = CreateParticles(payline._positions[0], GetPaylineColor(payline), _arePaylinesShown);

        HelperMethods.CallAfterDelay(() =>
                                     {
                                         if (fx != null)
                                         {
                                             Destroy(fx.gameObject);
                                         }
                                     }, _paylineParticlesTrailLifetime);

        // Starts with a zero-progress first segment: on the first frame the last point is pulled
        // back to position 0, and it then moves toward position 1.
        vectorLine.points3.Add(payline._positions[0]);
        vectorLine.points3.Add(payline._positions[1]);
        
		float timer = 0f;
		int counter = 1;
        Vector3 angle = (payline._positions[counter] - payline._positions[counter - 1]);

		while (true)
        {
			timer += Time.deltaTime * _smoothLineTuningValue;
            
			if (timer >= 1f)
			{
                // make sure the last position of the vector line is at the targeted position
				vectorLine.points3[counter - (counter - (vectorLine.points3.Count - 1))] = payline._positions[counter];
                
				timer = 0f;
				counter++;

				// The head ends at _NUM_REELS + 2 or at the end of the positions, whichever comes
				// first.
				if (counter >= _NUM_REELS + 2)
				{
                    if (vectorLine.active)
					{
						vectorLine.Draw3D();
                    }
					break;
				}

				if (counter >= payline._positions.Length)
				{
					break;
				}
                
				vectorLine.points3.Add(payline._positions[counter]);
                
				// Once the tail has removed points, the list is shorter than counter + 1 and the
				// head stops here.
				if (counter - 1 >= payline._positions.Length || counter >= vectorLine.points3.Count)
				{
					break;
				}
                
				// The newly added point is reset to the previous target, so the new segment grows
				// from there instead of appearing complete.
				vectorLine.points3[counter] = payline._positions[counter - 1];
                angle = (payline._positions[counter] - payline._positions[counter - 1]);
			}

            // This is the same last-point index as above; the head point then lies angle * timer
            // past the previous target.
            int counterPos = counter - (counter - (vectorLine.points3.Count - 1));
            vectorLine.points3[counterPos] = payline._positions[counter - 1] + angle * timer;

            if (fx != null)
            {
                fx._fx.emissionRate = (fx._emissionRate / _paylineParticles.Count) * _particleEmitCountScale;
                MoveParticlesTo(fx, vectorLine.points3[counterPos]);
            }

            if (vectorLine.active)
			{
				vectorLine.Draw3D();
            }
            yield return 1;
		}
    }

    private void ShowPaylineImmediately(PaylineSymbolPositions payline, int index)
    {
        StartCoroutine(ShowPaylineImmediatelyCor(payline, index));
    }

    private IEnumerator ShowPaylineImmediatelyCor(PaylineSymbolPositions payline, int index)
    {
        if (_invisible)
        {
            yield break;
        }

        if (_3dReels)
        {
            yield return StartCoroutine(Animated3D(payline));
        }
        else
        {
            // The shadow is half-transparent black and is hidden whenever the payline colour is
            // fully transparent.
            Color shadowColor = new Color(0f, 0f, 0f, 0.5f);
            Color paylineColor = GetPaylineColor(payline);
			
            if (paylineColor.a <= 0f)
            {
                shadowColor.a = 0f;
            }
		
			if (_hideVectorLine)
			{
                paylineColor.a = 0f;
                shadowColor.a = 0f;
			}
			
			VectorLine vectorLineShadow = CreateVectorLine(shadowColor);
            
			for (int i = 0; i < payline._positions.Length; i++)
			{
				// Each payline index sits 5 units further along -z, and its shadow is 2 units
				// lower and at z + 1 relative to its line, e.g. index 2 puts the line at z -10 and
				// the shadow at z -9.
				vectorLineShadow.points3.Add(payline._positions[i] + new Vector3(0, -2f, (1 - index * 5)));
            }

			vectorLineShadow.Draw3D();
			
			VectorLine vectorLine = CreateVectorLine(paylineColor);
            
			for (int i = 0; i < payline._positions.Length; i++)
			{
				vectorLine.points3.Add(payline._positions[i] + new Vector3(0, 0, (-index * 5)));
            }

			vectorLine.Draw3D();
			
			// The line is visible, hidden, then visible for a quarter of the animation time each;
			// it is then destroyed and a last quarter is waited, so the coroutine lasts one full
			// animation period.
			yield return new WaitForSeconds(SlotMachine._paylineAnimTime / 4f);
			
			vectorLine.active = false;
			vectorLineShadow.active = false;
			
			yield return new WaitForSeconds(SlotMachine._paylineAnimTime / 4f);
			
			vectorLine.active = true;
	        vectorLineShadow.active = true;
			
			yield return new WaitForSeconds(SlotMachine._paylineAnimTime / 4f);
	
			DestroyVectorLine(vectorLine);
			DestroyVectorLine(vectorLineShadow);
			
			yield return new WaitForSeconds(SlotMachine._paylineAnimTime / 4f);
		}
    }
    #endregion
	
    #region VectorLines

    private VectorLine CreateVectorLine(Color color)
    {
        // The line starts with an empty point list; callers add points before drawing.
        VectorLine retval = new VectorLine("Payline", new List<Vector3>(), _realPaylineWidthPixels, LineType.Continuous, Settings.Join);
        retval.material = _paylineParticlesPrefab._lineMaterial;
        retval.color = color;
        
        if (_3dReels)
        {
            // 3D reels draw on the 3D scene or 3D reels layer; flat reels draw on the reels
            // overlay layer.
            retval.layer = LayerMask.NameToLayer(_3dScene ? Layers.scene3D : Layers.reels3D);
        }
        else
        {
            retval.layer = LayerMask.NameToLayer(Layers.reelsOverlay);
        }
                
        // Registering the line lets ShowPayline and HidePayline toggle it and lets
        // DestroyAllVectorLines release it.
        _vectorLines.Add(retval);

        return retval;
    }

    private void DestroyVectorLine(VectorLine line)
    {
        if (line != null)
        {
            // The line is removed from the list before it is destroyed, so later toggles never
            // touch a destroyed line.
            _vectorLines.Remove(line);
            VectorLine.Destroy(ref line);
        }
    }

    private void DestroyAllVectorLines()
    {
        for (int i = 0; i < _vectorLines.Count; i++)
        {
            VectorLine line = _vectorLines[i];
            VectorLine.Destroy(ref line);
        }

        _vectorLines.Clear();

        DestroyAllParticles();
    }

	private void DestroyScatterHighlight(Transform highlight) 
	{ 
		if (highlight != null) 
		{ 
			_scatterHighlights.Remove(highlight); 
		} 
	}

	private void DestroyScatterHighlights() 
	{ 
		foreach (Transform t in _scatterHighlights) 
		{ 
			Destroy(t.gameObject); 
		} 
		
		_scatterHighlights.Clear(); 
	}

    private Color GetPaylineColor(PaylineSymbolPositions payline)
    {
        if (SlotMachine.instance._themeConfig._useCustomPaylinesColor)
        {
            return SlotMachine.instance._themeConfig._customPaylinesColor;
        }
        else if (SlotMachine.instance._themeConfig._useRainbowPaylinesColor)
		{
            if (payline != null && payline._paylineResult != null && _colorsPrefab != null && _colorsPrefab._colors != null && _colorsPrefab._colors.Length > 0)
            {
                // Rainbow colours cycle by payline id, e.g. id 7 with 5 colours uses colour 2;
                // without a usable palette the colour is white.
                return _colorsPrefab._colors[payline._paylineResult._paylineId % _colorsPrefab._colors.Length];
            }
			return UnityEngine.Color.white;
		}
		
        // A custom colour wins over rainbow; with neither, the particle prefab's tint is used.
        return _paylineParticlesPrefab._lineTint;
    }
    
    #endregion
    
    #region Particles
    
    private PaylineFx CreateParticles(Vector3 position, Color color, bool simplify)
    {
        if (_paylineParticlesPrefab == null)
        {
            ZENLANIX.Debug.LogError("Payline fx prefab is NULL");
            return null;
        }
        
        PaylineFx retval = Instantiate(_paylineParticlesPrefab, position, Quaternion.identity) as PaylineFx;

        if (retval == null)
        {
            ZENLANIX.Debug.LogError("Payline fx is NULL");
            return null;
        }

		retval._t.position = position;

        // Both callers pass _arePaylinesShown as simplify; a simplified effect is not started with
        // Play.
        if (simplify)
        {
            retval.Simplify();
        }
        else
        {
            retval._fx.Play();
        }

        retval.Colorize(color);
        // Listed effects count toward the emission split in the animation loops.
        _paylineParticles.Add(retval);
        
        return retval;
    }

    private void DestroyParticles(PaylineFx fx, float delay = 2f)
    {
        if (fx == null)
        {
            return;
        }

        // Emission stops at once, but the game object lives delay seconds longer (2 by default)
        // before it is destroyed.
        StopParticles(fx);
        _paylineParticles.Remove(fx);
        HelperMethods.CallAfterDelay(() =>
                                     {
                                         if (fx != null)
                                         {
                                             Destroy(fx.gameObject);
                                         }
                                     }, delay);
    }

    private void DestroyAllParticles()
    {
        foreach (var fx in _paylineParticles)
        {
            fx.Simplify();
            Destroy(fx);
        }

        _paylineParticles.Clear();
    }

    private void StopParticles(PaylineFx fx)
    {
        if (fx == null || fx._fx == null)
        {
            return;
        }

        fx._fx.Stop();
    }
    
    private void MoveParticlesTo(PaylineFx fx, Vector3 newPos)
    {
        if (fx == null)
        {
            return;
        }

        // Particles always render at _paylineParticlesZ, 210 by default, whatever z the line point
        // has.
        newPos.z = _paylineParticlesZ;
        fx._t.position = newPos;
    }
    
    #endregion
    
#region LineSettings

    /// <summary>
    /// Serializable so the join style can be set in the inspector; the default is Weld.
    /// </summary>
    [System.Serializable]
    public class LineSettings
    {
        public Joins Join = Joins.Weld;
    }
    
#endregion
}

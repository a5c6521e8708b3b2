/*
 * Positions a highlight over a reel symbol and drives shader effects on it by writing material
 * floats each frame. Setup places it under PaylineController's transform at a symbol's local
 * position, and SetupEffectMaterial configures the effect material before a Play method starts an
 * effect coroutine.
 */
using UnityEngine;
using System.Collections;

public partial class SymbolHighlight : MonoBehaviour
{
	private const float HIGHLIGHT_ANIM_STEP = 0.6f;

    public tk2dSprite _effectSprite;
    public Material _effectMat;
    /// <summary>
    /// Static, so across all highlights only the first Play call starts an effect coroutine; while
    /// it stays set, later calls on any instance start nothing.
    /// </summary>
    public static bool _gotHighlightController;

    public Transform _t;
    public GameObject _go;
    public GameObject _animGo;
    public tk2dAnimatedSprite _animSprite;
    
    public Vector3   _oldPos;
    public Vector3   _targetPos;

    public Color     _oldColor;
    public Color     _targetColor;

    public bool      _visible;
    
    public bool      _animating;

    public float     _totalTime;
    public float     _runTime;

    public int       _row;

    public int _col;
    
    protected virtual void Awake()
    {
        Hide();
    }
    
    /// <summary>
    /// Move the highlight to the target Symbol
    /// </summary>
    public void Setup(Vector3 localPos, int col, int row)
    {
		// Stops this instance's running effect coroutine; the static flag is not cleared here.
		StopAllCoroutines ();

		_t.parent = PaylineController.instance.transform;
		_t.localScale = new Vector3(1f,1f,1f);

		_row = row;
		_col = col;
		_t.localPosition = localPos;
    }

    public void SetupEffectMaterial(SymbolValue symbolValue, SymbolSpriteData newSprite, Shader shader, Texture maskTex)
    {
        _go.SetActive(true);
        _effectSprite.gameObject.SetActive(true);

        _effectMat.SetTexture("_MaskTex", maskTex);
		_effectMat.shader = shader;
		_effectSprite.GetComponent<Renderer>().sharedMaterial = _effectMat;
    }

    public void PlaySymbolEffect_HighlightMask()
    {
        if (!_gotHighlightController)
        {
            _gotHighlightController = true;
            StartCoroutine(HighlightMaskAnimateCor());
        }
    }

    protected IEnumerator HighlightMaskAnimateCor()
    {
		var s = HIGHLIGHT_ANIM_STEP;
        while (true)
        {
            _effectMat.SetFloat("_ScrollU", s);
            // _ScrollU starts at 0.6 and falls by 0.6 per second without bound, e.g. -0.6 after 2
            // seconds.
            s += Time.deltaTime * -0.6f;
            yield return 0;
        }
    }
    
    #region colorScroll
    
    public void PlaySymbolEffect_ColorScroll()
    {
        if (!_gotHighlightController)
        {
            _gotHighlightController = true;
            StartCoroutine(ColorScrollAnimateCor());
        }
    }

    protected IEnumerator ColorScrollAnimateCor()
    {
		_effectMat.SetFloat("_ScrollU", 0.6f);
        float t = 0f;
        float currentTime = 0f;
        float endTime = SlotMachine._paylineAnimTime;
        
        while (true)
        {
            // t is elapsed time over the payline animation time and keeps growing past 1: with an
            // animation time of 2 seconds, 1 second gives 0.5 and 4 seconds gives 2.
            t = currentTime / endTime;
            _effectMat.SetFloat("_ColorScroll", t);
            yield return 0;
            currentTime += Time.deltaTime;
        }
    }
    #endregion colorScroll

    public virtual void FlashColor()
    {

    }
}

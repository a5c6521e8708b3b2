/*
 * Banner that slides in from an offset position to announce won free spins, a won bonus game or
 * spins remaining, and slides out again, deactivating itself at the end. Show picks a template by
 * mode and fills in the count; it animates only when the object is inactive, and otherwise just
 * snaps into place with the new text. A separate label can be scaled in, playing a glow once it
 * arrives, and scaled out.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class SliderFreeSpins : UIComponent 
{
    public enum Mode
    {
        YouWonFreeSpins,
        YouWonBonusGame,
        FreeSpinsRemaining,
    }

    /// <summary>
    /// Fallbacks copied in by Awake when the serialized strings are empty.
    /// </summary>
    const string _textDefaultSpinsRemaining = "Free spins remaining: %FREE_SPINS%";
    const string _textDefaultYouWonFreeSpins = "You won %FREE_SPINS% free spins!";
    const string _textDefaultYouWonBonusGame = "You won a bonus game!";
    
    public static SliderFreeSpins instance;
    public string _textSpinsRemaining = "Free spins remaining: %FREE_SPINS%";
    public string _textYouWonFreeSpins = "You won %FREE_SPINS% free spins!";
    public string _textYouWonBonusGame = "You won a bonus game!";
    public float _slideInTime = 0.25f;
    public float _slideOutTime = 0.15f;
    public TextBoxProxy _text;
    /// <summary>
    /// Offset from the shown position to the hidden one; the default puts the hidden spot 150 units
    /// higher.
    /// </summary>
    public Vector3 _hiddenPosDelta = new Vector3(0, 150, 0);
    public Transform _labelT;
    public ParticleSystem _glowFx;
    protected Vector3 _showPos, _hidePos;
    protected Vector3 _labelLp;
    
    public override void Awake ()
    {
        base.Awake();
        instance = this;


        // X comes from Brain._slotMachineMiddle; the shown and hidden positions both derive from
        // this adjusted start position.
        _startPosition.x = Brain._slotMachineMiddle;
        _showPos = _startPosition;
        _hidePos = _showPos + _hiddenPosDelta;

        if(_labelT != null)
        {
            _labelLp = _labelT.localPosition;
        }

        if(string.IsNullOrEmpty(_textSpinsRemaining))
        {
            _textSpinsRemaining = _textDefaultSpinsRemaining;
        }

        if(string.IsNullOrEmpty(_textYouWonFreeSpins))
        {
            _textYouWonFreeSpins = _textDefaultYouWonFreeSpins;
        }

        if(string.IsNullOrEmpty(_textYouWonBonusGame))
        {
            _textYouWonBonusGame = _textDefaultYouWonBonusGame;
        }
    }

    void Start()
    {
        // Starts inactive, so the first Show takes the slide-in path.
        gameObject.SetActive(false);
        Hide();
    }

    public void Show(Mode mode, int amount)
    {
        switch(mode)
        {
            case Mode.YouWonBonusGame:
                SetText(_textYouWonBonusGame);
            break;

            case Mode.YouWonFreeSpins:
                SetText(FormatString(_textYouWonFreeSpins, amount));
            break;

            case Mode.FreeSpinsRemaining:
                SetText(FormatString(_textSpinsRemaining, amount));
            break;
        }

        // Only an inactive banner slides in; calling Show while it is visible replaces the text
        // and snaps it to the shown position.
        if(gameObject.activeInHierarchy == false)
        {
            gameObject.SetActive(true);
    		_t.position = _hidePos;
    		HOTween.To(_t, _slideInTime, new TweenParms().Prop("position", _showPos));
        }
		else
		{
			_t.position = _showPos;
		}		
	}


    public void Hide()
    { 
		// Deactivation happens in the completion callback, so a Show during the slide out finds
		// the object still active and snaps it back into place.
		HOTween.To(_t, _slideOutTime, new TweenParms().Prop("position", _hidePos).OnComplete(()=>{gameObject.SetActive(false);}));
    }

    public void ShowLabel()
    {
        if(_labelT == null)
            return;

        // The glow plays only after the scale-up completes.
        HOTween.To(_labelT, _slideInTime, new TweenParms().Prop("localScale", Vector3.one).OnComplete(()=>{
            if(_glowFx != null)
            {
                _glowFx.Play();
            }
        }));
    }

    public void HideLabel()
    {
        if(_labelT == null)
            return;

        // The glow stops at once, while the scale-down is still running.
        HOTween.To(_labelT, _slideOutTime, new TweenParms().Prop("localScale", Vector3.zero));
        if(_glowFx != null)
        {
            _glowFx.Stop();
        }
    }

    private void SetText(string val)
    {
        if(_text != null)
        {
            _text.text = val;
        }
    }

    private string FormatString(string input, int freeSpins)
    {
        string res = input;
        // Every occurrence of the token is replaced, e.g. "You won %FREE_SPINS% free spins!" with
        // 10 gives "You won 10 free spins!"; templates without it pass through unchanged.
        res = res.Replace("%FREE_SPINS%", freeSpins.ToString());
        return res;
    }
}

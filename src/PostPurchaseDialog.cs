using UnityEngine;
using System.Collections;

/// <summary>
/// Shows coins and VIP points from a purchase, then animates the tier progress bar from the
/// pre-purchase level up to the current one.
/// </summary>
public class PostPurchaseDialog : FullScreenWindow
{
    private const string _awarededVIPStr = "+{0} VIP POINTS";
    private const string _toNextVIPStr = "{0} VIP POINTS TO NEXT TIER";
    
    public TextBoxProxy _title;

    public TextBoxProxy _buttonLabel;

    [Header("Coins")]
    public TextBoxProxy _coinAmount;

    [Header("VIP Status")]
    public TextBoxProxy _awardedText;
    public TextBoxProxy _toNextText;
    public ProgressBarControl _progressBar;
    public GameObject _progressBarMaxLevel;

    [System.Serializable]
    public class VIPLevelView
    {
        public UnityEngine.UI.Image _image;
        public TextBoxProxy _name;
    }

    public VIPLevelView _currentVIP;
    public VIPLevelView _nextVIP;
    public GameObject _vipLevelUpHighlight;
    
    private GameObject _coinRainPrefab = null;
    private GameObject _coinRain = null;
    
    private AudioSource _bigWinAudioSource;
    private Coroutine _bigWinDelayCor;

    private int _animOldLevel;
    private int _animNewLevel;
    private IEnumerator _vipAnimationCor;

    public void Set(PurchaseResult purchaseResult)
    {
        IAPPackageData package = purchaseResult._package;
        VipManagerModel vipModel = Brain.instance._vipManagerModel;
        Set(package.FinalCoinAmount(vipModel), purchaseResult._vipPoints._points);
    }

    /// <summary>
    /// Expects the model to already include finalVipPoints, so subtracting them recovers the state
    /// before the purchase.
    /// </summary>
    public void Set(double finalCoinAmount, float finalVipPoints)
    {
        VipManagerModel vipModel = Brain.instance._vipManagerModel;
        VipManagerView vipView   = VipManagerView.instance;
        double coinAmount        = finalCoinAmount;
   
        int oldLevel = vipModel.GetCurrentLevel();

        // calculate the points you have now without the ones you just got
        int oldTotalPoints       = Mathf.Max((int)(vipModel.GetTotalPoints() - finalVipPoints), 0);
        int oldLevelNoPurchase = vipModel.GetLevelForPoints(oldTotalPoints);
        int pointsNoPurchase = 0;
        if (oldLevelNoPurchase == 0)
        {
            // no purchase + purchonased are in the level 0
            pointsNoPurchase = oldTotalPoints;
        }
        else
        {
            // total points for all previous levels before this adddiiton
            int pointsTotalFromAllPreviousLevels = vipModel.GetTotalPointsFromAllPreviousLevels(oldLevelNoPurchase);
            // get the difference, so the number of points user has in the current level w/o new score
            pointsNoPurchase = oldTotalPoints - pointsTotalFromAllPreviousLevels;
        }

        // Refers to the level after the purchase, since the model already holds the new points.
        bool isMaxLevel = (oldLevel == vipModel.GetMaxLevel());

        // for the animation 
        _animOldLevel = oldLevelNoPurchase;
        // If these two levels differ, the purchase crossed at least one tier and AnimateVIP walks
        // through each one.
        _animNewLevel = oldLevel;

        // The "##,#" format writes zero as an empty string, so a zero amount shows blank.
        _coinAmount.text = coinAmount.ToString("##,#");
        _awardedText.text = string.Format(_awarededVIPStr, finalVipPoints.ToString("##,#"));
        
        if (_toNextText != null)
        {
            if (isMaxLevel)
            {
                _toNextText.text = string.Empty;
            }
            else
            {
                // Example: 1,500 points needed for the next level with 1,200 held in it shows "300
                // VIP POINTS TO NEXT TIER".
                _toNextText.text = string.Format(_toNextVIPStr, (vipModel.GetPointsForNextLevel() - vipModel.GetCurrentPointsForLevel()).ToString("N0"));
            }
        }

        // The bar starts at the pre-purchase position without easing so the later animation has a
        // starting point.
        SetVIP(vipView, oldLevelNoPurchase, pointsNoPurchase, vipModel.GetPointsForNextLevel(oldLevelNoPurchase), isMaxLevel);

        // if max level - no animations, jsut show progress bar in the end (in case of max level - hide progress bar alttogether)
        if ((isMaxLevel) && (_animOldLevel == _animNewLevel) && (_progressBar != null))
        {
            _progressBar.gameObject.SetActive(false);
        }

        // making sure to show / hide level up highlight correctly initially, when no animation is going to be played
        if (_vipLevelUpHighlight != null)
        {
            if (oldLevelNoPurchase != oldLevel)
            {
                _vipLevelUpHighlight.SetActive(true);
            }
            else
            {
                _vipLevelUpHighlight.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Runs after the window is shown; each step waits the bar's ease time so tiers fill one after
    /// another.
    /// </summary>
    IEnumerator AnimateVIP(int oldLevel, int newLevel)
    {
        VipManagerModel vipModel = Brain.instance._vipManagerModel;
        VipManagerView vipView   = VipManagerView.instance;

        if (oldLevel != newLevel)
        {
            // animate all the way up to the new level
            for (int level = oldLevel; level <= newLevel; level++)
            {
                // do not touch first level (was set already)
                if (level != oldLevel)
                {
                    bool isMaxLevel = (level == vipModel.GetMaxLevel());
                    // Each new tier restarts the bar at zero with that tier's own range before it
                    // fills.
                    SetVIP(vipView, level, 0, vipModel.GetPointsForNextLevel(level), isMaxLevel);
                }

                // animate either to average (cur points - pointes for parevious level) or to the max points (if this is the level upgrade)
                if (level == newLevel)
                {
                    AnimateTo(vipModel.GetCurrentPointsForLevel()); // to avg
                }
                else
                {
                    // Intermediate tiers are filled to their full range to show completion.
                    AnimateTo(vipModel.GetPointsForNextLevel(level));
                }

                // looks like it's a max level now, no need to animate, switch to max leavel progres bar and stop
                if (level == vipModel.GetMaxLevel())
                {
                    if (_progressBar != null){_progressBar.gameObject.SetActive(false);}
                    if (_progressBarMaxLevel != null){_progressBarMaxLevel.gameObject.SetActive(true);}
                }

                // Reads _progressBar without a null check, unlike the other uses of it.
                yield return new WaitForSeconds(_progressBar._easeTime);
            }
        }
        else
        {
            // animate to avg points for the new old level
            AnimateTo(vipModel.GetCurrentPointsForLevel());
        }

        // final checks on the new level just in case
        if (newLevel == vipModel.GetMaxLevel())
        {
            if (_progressBar != null)
            {
                _progressBar.gameObject.SetActive(false);
            }

            if (_progressBarMaxLevel != null)
            {
                _progressBarMaxLevel.gameObject.SetActive(true);
            }
        }
    }
    
    private void AnimateTo(int points)
    {
        if (_progressBar != null)
        {
            _progressBar.SetValue(points, false);
        }
    }

    /// <summary>
    /// When at max level the next slot repeats the current sprite and shows "MAX LEVEL", since
    /// there is no level + 1.
    /// </summary>
    void SetVIP(VipManagerView vipView, int level, int points, int pointsMax, bool isMaxLevel)
    {
        _currentVIP._image.sprite = vipView.GetBigSpriteForVipLevel(level);
        _currentVIP._name.text = vipView.GetColoredNameForVipLevel(level);
            
        if (!isMaxLevel)
        {
            _nextVIP._image.sprite = vipView.GetBigSpriteForVipLevel(level + 1);
            _nextVIP._name.text = vipView.GetColoredNameForVipLevel(level + 1);
        }
        else
        {
            _nextVIP._image.sprite = vipView.GetBigSpriteForVipLevel(level);
            _nextVIP._name.text = "MAX LEVEL";
        }

        if (_progressBar != null)
        {
            _progressBar.SetValueRange(0, pointsMax);
            // The second argument appears to set the value immediately, while AnimateTo passes
            // false to ease.
            _progressBar.SetValue(points, true);
        }
    }

    protected override void BeforeShow()
    {
        ShowCoinFountain();
        // Kept so BeforeClose can stop the sound if the window closes before the delay ends.
        _bigWinDelayCor = StartCoroutine(PlayBigWinSoundWithDelay(1.5f));
    }

    protected override void AfterShow()
    {
        base.AfterShow();
        // The IEnumerator is stored, but the coroutine is started from it and never stopped here.
        _vipAnimationCor = AnimateVIP(_animOldLevel, _animNewLevel);
        StartCoroutine(_vipAnimationCor);
    }

    protected override void BeforeClose()
    {
        base.BeforeClose();
        HideCoinFountain();

        if (_bigWinAudioSource != null)
        {
            // A short fade to zero volume instead of a hard cut.
            AudioPlayer.instance.FadeAudioSource(_bigWinAudioSource, 0.1f, 0f, 0f, false);
        }

        if (_bigWinDelayCor != null)
        {
            StopCoroutine(_bigWinDelayCor);
        }
    }

    private IEnumerator PlayBigWinSoundWithDelay(float delay)
    {
        // With no clip set there is no wait and nothing plays; the handle is still cleared.
        if (AudioPlayer.instance._globalAudio._bigWinSound._audioClip != null)
        {
            yield return new WaitForSeconds(delay);
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._bigWinSound, 
                                                    0f, 
                                                    1f, 
                                                    aSrc => { _bigWinAudioSource = aSrc; },
                                                    a => { _bigWinAudioSource = null; });
        }
        _bigWinDelayCor = null;
    }
    
    private void ShowCoinFountain()
    {
        _coinRainPrefab = Resources.Load(GameSettings.instance._footprint.coinFountain) as GameObject;
        if (_coinRainPrefab != null)
        {
            _coinRain = Instantiate(_coinRainPrefab);
            // Follows the dialog horizontally and sits at zero on y and z.
            _coinRain.transform.position = new Vector3(this.transform.position.x, 0, 0);
        }
    }
    
    private void HideCoinFountain()
    {
        if (_coinRain != null)
        {
            Destroy(_coinRain);
        }
    }
}

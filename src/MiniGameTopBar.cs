/*
 * Sets up a minigame top bar's coin counter on Start: a 0.1 s update time and the _coinPretext
 * prefix, then a reset, or an error log if no balance is assigned.
 */
using UnityEngine;
using DG.Tweening;
using Holoville.HOTween;
using UnityEngine.UI;

public class MiniGameTopBar : MonoBehaviour
{
    #region members
    public CreditBalance _creditBalance;
    public TextBoxProxy _hintText;
    private string _startPreText;
    public Image _hintIcon;
    public Image _coinIcon;
    public string _coinPretext = string.Empty;
    #endregion
    #region built_in_methods
    void Start() {
        if(_creditBalance != null) {
            _creditBalance._uiUpdateTime = 0.1f;
            _creditBalance._preText = _coinPretext;
            _creditBalance.Reset();
        }
        else {
            FC.Debug.LogError("Credit balance not set for MiniGameTopBar.");
        }
    }
    #endregion
}

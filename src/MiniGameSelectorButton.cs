/*
 * Forwards a UI click to whatever handler is assigned to OnClick and passes the button itself, so
 * the handler can read _gameName.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

public class MiniGameSelectorButton : MonoBehaviour {

    #region members
    public string _gameName;
    public Action<MiniGameSelectorButton> OnClick;
    #endregion
    #region public_methods
    public void OnClickEvent() {
        if(OnClick != null) {
            OnClick(this);
        }
    }
    #endregion
}

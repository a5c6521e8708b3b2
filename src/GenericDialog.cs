using System;
using UnityEngine;

/// <summary>
/// A question with a yes and a no button (the no button is left out when it has no text); the
/// callback gets the answer, and false when the dialog is closed without one.
/// </summary>
public class GenericDialog : FullScreenWindow
{
    public static GenericDialog instance;

    public TextBoxProxy _title;
    public TextBoxProxy _body;
    public TextBoxProxy _yesText;
    public TextBoxProxy _noText;
    public GameObject _noButton;

    private Action<bool> _callback;

    public override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (instance == this)
        {
            instance = null;
        }
    }

    public void SetData(string title, string bodyText, Action<bool> callback, string yesButtonText, string noButtonText)
    {
        _title.text = title;
        _body.text = bodyText;
        _yesText.text = yesButtonText;
        _noText.text = noButtonText;
        _noButton.SetActive(!string.IsNullOrEmpty(noButtonText));
        _callback = callback;
    }

    public void YesButtonClicked()
    {
        Answer(true);
        Hide(true);
    }

    public void NoButtonClicked()
    {
        Answer(false);
        Hide(true);
    }

    protected override void BeforeClose()
    {
        Answer(false);
    }

    /// <summary>
    /// The callback runs once, with the first answer.
    /// </summary>
    private void Answer(bool answer)
    {
        Action<bool> callback = _callback;
        _callback = null;
        if (callback != null)
        {
            callback(answer);
        }
    }
}

using System;

/// <summary>
/// A message with an OK and a cancel button; the callback gets "ok" or "cancel" (also when the
/// box is closed without a button).
/// </summary>
public class MessageBoxDialog : FullScreenWindow
{
    public const string OK = "ok";
    public const string CANCEL = "cancel";

    public TextBoxProxy _title;
    public TextBoxProxy _body;

    private Action<string> _callback;

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    public void SetData(string title, string bodyText, Action<string> callback)
    {
        _title.text = title;
        _body.text = bodyText;
        _callback = callback;
    }

    public void OkButtonClicked()
    {
        Answer(OK);
        Hide(true);
    }

    public void CancelButtonClicked()
    {
        Answer(CANCEL);
        Hide(true);
    }

    protected override void BeforeClose()
    {
        Answer(CANCEL);
    }

    private void Answer(string answer)
    {
        Action<string> callback = _callback;
        _callback = null;
        if (callback != null)
        {
            callback(answer);
        }
    }
}

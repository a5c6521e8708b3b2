// Stand-in for Prime31 Etcetera's Android calls (EtceteraAndroid): an alert or review prompt stays
// open until the host or a test answers it (AnswerAlert, AnswerReview), which raises the
// EtceteraAndroidManager events; the store page and the e-mail composer are logged.
using UnityEngine;

public static class EtceteraAndroid
{
    enum Prompt { None, Alert, Review }

    static Prompt _open;

    /// <summary>The title and message of the open alert or review prompt, or null.</summary>
    public static string openPrompt { get; private set; }

    public static void showAlert(string title, string message, string positiveButton)
    {
        Open(Prompt.Alert, title, message, positiveButton);
    }

    public static void askForReviewNow(string title, string message, bool showCancel)
    {
        Open(Prompt.Review, title, message, showCancel ? "Rate, Cancel" : "Rate");
    }

    public static void openReviewPageInPlayStore(bool doNotRate)
    {
        Debug.Log("EtceteraAndroid: opening the store review page (doNotRate " + doNotRate + ")");
    }

    public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
    {
        Debug.Log("EtceteraAndroid: e-mail composer to " + toAddress + ", subject \"" + subject + "\": " + text);
    }

    /// <summary>
    /// Answers the open alert: a button's text presses it, null cancels it. Returns false when no
    /// alert is open.
    /// </summary>
    public static bool AnswerAlert(string buttonText)
    {
        if (_open != Prompt.Alert)
            return false;
        Close();
        if (buttonText == null)
            EtceteraAndroidManager.AlertCancelled();
        else
            EtceteraAndroidManager.AlertButtonClicked(buttonText);
        return true;
    }

    /// <summary>
    /// Answers the open review prompt: rate opens the store page. Returns false when no review
    /// prompt is open.
    /// </summary>
    public static bool AnswerReview(bool rate)
    {
        if (_open != Prompt.Review)
            return false;
        Close();
        if (rate)
        {
            EtceteraAndroidManager.AskForReviewWillOpenMarket();
            openReviewPageInPlayStore(false);
        }
        return true;
    }

    static void Open(Prompt prompt, string title, string message, string buttons)
    {
        _open = prompt;
        openPrompt = title + "\n" + message + "\n[" + buttons + "]";
        Debug.Log("EtceteraAndroid: " + openPrompt.Replace('\n', ' '));
    }

    static void Close()
    {
        _open = Prompt.None;
        openPrompt = null;
    }
}

// Stand-in for Prime31 Etcetera's Android event manager (EtceteraAndroidManager): the events raised
// when an alert or the review prompt that EtceteraAndroid showed is answered.
using System;

public static class EtceteraAndroidManager
{
    public static event Action<string> alertButtonClickedEvent;
    public static event Action alertCancelledEvent;
    public static event Action askForReviewWillOpenMarketEvent;

    internal static void AlertButtonClicked(string buttonText)
    {
        alertButtonClickedEvent?.Invoke(buttonText);
    }

    internal static void AlertCancelled()
    {
        alertCancelledEvent?.Invoke();
    }

    internal static void AskForReviewWillOpenMarket()
    {
        askForReviewWillOpenMarketEvent?.Invoke();
    }
}

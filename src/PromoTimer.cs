using System;

/// <summary>
/// When a shown promo's offer ends; Promo sets the end time as it initializes and PromoTimerText
/// counts down to it. Until then the timer reads as ended now.
/// </summary>
public class PromoTimer
{
    public string _id;
    public DateTime _endTIme;

    public PromoTimer(string id, bool utc)
    {
        _id = id;
        _endTIme = utc ? DateTime.UtcNow : DateTime.Now;
    }
}

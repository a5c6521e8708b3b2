using UnityEngine;
using System;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class PromoTimerText: MonoBehaviour
{
	public enum TimeType
	{
		Seconds,
		Minutes,
		Hours
	}

	//the promo to reference for getting the iap package
	public Promo _promo;

	//text component
	protected TextMeshProUGUI _text;

	//first iap package of this promo
	protected IAPPackageData _package;

	//the original text with placeholders for parameters
	private string _originalText;

	public TimeType TypeOfTime;
	[HideInInspector] public DateTime _promoExpiresAt;

	public string _replaceText = string.Empty;

	// Use this for initialization
	void Awake()
	{
		if (_promo == null)
		{
			FC.Debug.LogError ("No promo referened in " + this.gameObject.name);
		}

		_text = this.GetComponent<TextMeshProUGUI>();
		if (_text != null)
		{
			_originalText = _text.text;
		}
	}

	// Use this for initialization
	void Start()
	{
		if (_text != null)
		{
			_originalText = _text.text;
		}
	}

	// Update is called once per frame
	void Update()
	{
		UpdateLabel();
	}

	//Gets the time left for the promo and updates the label
	void UpdateLabel()
	{
		if (_promo == null)
		{
			SetText(new TimeSpan(0));
			return;
		}
		// _endTIme is compared with UtcNow, so it must be a UTC time.
		SetText(_promo._timer._endTIme.Subtract(System.DateTime.UtcNow));
	}

	//Sets the timer label text
	void SetText(TimeSpan timeLeft)
	{
		// An expired promo shows zero rather than negative values.
		if (timeLeft.TotalMilliseconds < 0)
			timeLeft = TimeSpan.Zero;

		// "99" is shown only for a TimeType outside the three cases.
		string replacementValue = "99";

		switch (TypeOfTime)
		{
			case TimeType.Seconds:
			// Seconds and Minutes show the component within the minute or hour, but Hours shows
			// total hours floored. For 1 day 2h 5m 9s, that gives "09", "05" and "26".
			replacementValue = timeLeft.Seconds.ToString("00");
			break;
		case TimeType.Minutes:
			replacementValue = timeLeft.Minutes.ToString("00");
			break;
		case TimeType.Hours:
			replacementValue = Math.Floor(timeLeft.TotalHours).ToString("00");
			break;
		default:
			break;
		}

		if (_text != null)
		{
			_text.text = _originalText.Replace(_replaceText, replacementValue);
		}
	}

}

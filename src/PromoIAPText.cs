using UnityEngine;
using System;
using TMPro;

/*
	This script allow you to show some information based on the specific IAP promotion from the external source
	provided by the back-end.

	1. Attached this monoscript to the text UI component that you want to show the information.
	2. Set script parameters : Reference of the promo that this text component will get the ower/first iap package to show
 */

[RequireComponent(typeof(TextMeshProUGUI))]
public class PromoIAPText : MonoBehaviour
{
	//the promo to reference for getting the iap package
	public Promo _promo;

	//text component
	protected TextMeshProUGUI _text;

	//first iap package of this promo
	protected IAPPackageData _package;

	//the original text with placeholders for parameters
	private string _originalText;

	//we will check these values to see if the text should be updated 
	//only when there's a change, to avoid unnessesarily update the text every frame
	private int _tempAmount = -1;
	/// <summary>
	/// Starting at -1 makes the first Update write the label, unless the amount itself is -1.
	/// </summary>
	private int _currentAmount = -1;

	// Use this for initialization
	void Awake()
	{
		if (_promo == null)
		{
			FC.Debug.LogError ("No promo referened in " + this.gameObject.name);
		}

		_text = this.GetComponent<TextMeshProUGUI>();
		_originalText = _text.text;


		// Requires a non-null _promo with at least one package. The null check above only logs, so
		// a missing promo throws here.
		_package = _promo._iapPackageDatas[0];
		if (_package == null)
			FC.Debug.LogError("Promo does not contain an iAP package!");
	}

	// Use this for initialization
	void Start()
	{
		// Captured again in Start, so any text change made between Awake and Start becomes the
		// template.
		_originalText = _text.text;
	}

	// Update is called once per frame
	void Update()
	{
		UpdateLabel();
	}

	//Update the value of the text by getting the latest amount from the promo's package
	//and calcualting with  the current VIP points.
	//When update it will replace original text with the parameter value.
	//The original text is expected to have 3 placeholders {0}, {1}, {2}
	//which recpresent dollar price, coin amounts, bonus percent
	void UpdateLabel()
	{
		if (!Brain.instance.isActiveAndEnabled)
		{
			return;
		}

		// The amount is truncated to an int. The label is rebuilt only when this amount changes,
		// so a change in price or bonus alone does not redraw it.
		int amount = (int)(_package.FinalCoinAmount(Brain.instance._vipManagerModel));

		//Only update the label if they are different
		if (amount != _currentAmount)
		{
			// Literal token replacement rather than string.Format. With price 4.99 and 50000
			// coins, "{0} for {1}" becomes "4.99 for 50000".
			_text.text = _originalText.Replace("{0}", _package.dollarPrice.ToString()).Replace("{1}", amount.ToString()).Replace("{2}", _package.percentBonus.ToString());
			_currentAmount = amount;
		}
	}
}

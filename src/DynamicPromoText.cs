using UnityEngine;

public class DynamicPromoText : MonoBehaviour
{
	//A ref to the promo which will have the values 
	public Promo _promo;

	//The combo ID which we are going to pull info for (i.e. Bronze, Tiger..)
	public int _comboId;

	//Text boxes we need where the content is wired for us
	public CustomFont _coinAmount;

	public CustomFont _expAmount;

	public CustomFont _keysAmount;

	public CustomFont _vipAmount;

	//We pull the price from the store
	//So we use our price update system where we point to the item we want
	public CustomFont _price;

	//We do the same thing for the strikethrough price
	public CustomFont _strikeThrough;

	public CustomFont _bonusPercent;

	//We just start this puppy up with what we need
	void Start ()
	{
		PromoInfo.ComboInfo combo = _promo._info.GetCombo( _comboId );

		UpdateText( _coinAmount, combo._coinAmount );
		UpdateText( _expAmount, combo._expAmount );
		UpdateText( _keysAmount, combo._keyAmount );
		UpdateText( _vipAmount, combo._vipPoints );

		//Check if the sku is empty before we update the pricing
		//If it's empty, we hide the text and log the error
		if ( combo._sku.IsEmpty() )
		{
			// Passing zero hides the price text, because UpdateText hides any zero value.
			UpdateText( _price, 0 );
		}
		else
		{
			_price.SetPriceText(IAPManager.instance.GetPriceForSku(combo.GetFullSku()));
		}

		double strikeThrough;
		// A numeric _strikeThrough is shown as a plain number. Any other value is treated as a
		// sku, and that sku's store price is shown.
		if ( double.TryParse( combo._strikeThrough, out strikeThrough ) )
		{
			UpdateText( _strikeThrough, strikeThrough );
		}
		else
		{
			string sale = IAPManager.instance.GetPriceForSku (combo.GetFullStrikeThrough());
			// A store price of "???" is treated as unavailable, and the strikethrough text is
			// hidden.
			if(sale == "???")
			{
				UpdateText( _strikeThrough, 0 );
			}
			else
			{
				_strikeThrough.SetPriceText(sale);
			}
		}

		UpdateText( _bonusPercent, combo._bonusPercent );
	}

	/// <summary>
	/// Updates the text.
	/// </summary>
	/// <param name="textbox">Textbox.</param>
	/// <param name="value">Value.</param>
	void UpdateText(CustomFont textbox, double value )
	{
		// A null textbox is skipped. A zero value deactivates the whole GameObject instead of
		// showing 0, and nothing here turns it back on.
		if ( textbox != null )
		{
			if ( value == 0 )
			{
				Debug.Log ( "DynamicPromoText: no value for " + textbox.gameObject.name + ", hiding text" );
				textbox.gameObject.SetActive( false );
			}
			else
			{
				textbox.SetTextSpecial( value );
			}
		}
	}
}

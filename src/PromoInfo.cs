using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// This class is just a container for a promo's info returned from the server.
/// It's designed to be lightweight so we don't have the overhead of a MonoBehaviour running in the scene.
/// </summary>
public class PromoInfo
{
	public double _coinAmount;			// How much coins this will give
	public double _expAmount;			// How much xp this will give
	public int _keyAmount;				// How many towers keys this will give
	public int _vipPoints;				// How many vip points this will give
	public string _sku;					// Our SKU id
	public string _coinStoreName;		// The name of the Coin Package this will give (eg. small, medium, large)
	public string _id;					// The Id of the sale (set from the server, e.g. "2015_01_SALE_001")
	public string _segmentName;			// Indicates if this is a limited special offer, etc.

	public string _url;					// If this promo has a deeplink, this will be set
	public double _triggerTime;         // How many minutes into the session this should be triggered (0 if just on launch)
	public double _retriggerTime;       // How many minutes until this promo can be retriggered next
	public string _type;                // "sale" or "event" or "store" or "gift"
	public string _trigger;              // "auto" will automatically popup, "welcome" will pop up being a welcome back popup only (you can only get it as a welcome, it
                                        // doesn't add to the gift queue if you are in an active session, etc)
	public TriggerType _triggerType;
	public PromoType _promoType;
	public int _showTime;               // How many minutes this should show for (set to 0 for just once. Promo can still be retriggered, but this is just the time in-game to show it for)
	public int _priority;				// Used to break ties in cases of multiple popups being possible. Higher priority takes precedence
	public int _priority2;				// Used to further break ties after we've checked the priority column
	public string _vipLevel;            // Which vip leve the promo should go to
	public DateTime _startDateUTC;      // Start display UTC date. Set to DateTime.Min if this promo should always be up
	public DateTime _endDateUTC;		// End date of sale. Sat UTC DateTime.Max if this promo should always be up
	public IAPPackageData[] _iapPackageData;	// Only used if this is a IAP sale
	public double _promoTime;			// How soon after a promo opens to close
	public ComboInfo[] _comboInfo;		// A promo might have more than 1 variation to it. Index is the ID
	public int _purchasingCombo;		// The combo id of the combo in the promo that we purchase
	public SaleType _saleType;			// What type of sale is this (Discount, or Value-Added
	public double _salePercent;			// What percent is this sale? Note: for a Value-Add sale, it's how much of a bonus on purchase amount you get.
	public bool _forceSkip;				// If true, will be hidden in Deck of Cards UI
	public int _downloadStatus;			// From GameAssetDownloader. The download status for the promo

	#region Utility functions

	public enum PromoType
	{
		Sale,
		Store,
		Event,
		Gift,
		ConsecutiveDays
	}

	public enum SaleType
	{
		Default,
		ValueAddSale,
		DiscountSale
	}

	// What kind of trigger do we have?
	public enum TriggerType
	{
		Auto,						// We automatically trigger this sale
		Welcome,					// We only display this on a welcome order (you can never actually purchase it)
		ConsecutiveDays, 			// The Player gets this promo when they log in (daily prizes... )
		OocNoTourney,				// Ooc no tourney - Ready To Gamble
		OocTourney,					// Ooc w/ tourney - Ready To Gamble
		Bigwin						// Happens when player gets a big win
	}

	/// <summary>
	/// Gets the sku (with prefix) for the given comboId.
	/// </summary>
	/// <param name="comboId"> The index to the ComboInfo[] </param>
	/// <returns></returns>
	public string GetSku( int comboId = 0 )
	{
		// This indexes without a bounds check, unlike GetCombo, so a bad id throws.
		return _comboInfo[comboId].GetFullSku();
	}

	/// <summary>
	/// Get the combo info at the given index.
	/// </summary>
	/// <param name="comboId">Index into ComboInfo[]. If invalid id, will return null</param>
	/// <returns>ComboInfo or Null if invalid id</returns>
	public ComboInfo GetCombo(int comboId)
	{
		// Null check
		if ( _comboInfo == null )
		{
			FC.Debug.LogError( "PromoInfo.GetCombo: _comboInfo is null" );
			return null;
		}

		// Length check
		if (comboId < 0 || comboId >= _comboInfo.Length)
		{
			FC.Debug.LogError("PromoInfo.GetCombo: Invalid Combo Id: " + comboId );
			return null;
		}

		return _comboInfo[comboId];
	}

	/// <summary>
	/// Get the purchasing combo.
	/// </summary>
	/// <returns></returns>
	public ComboInfo GetPurchasingCombo()
	{
		// This returns null, with a logged error, when _purchasingCombo is out of range.
		return GetCombo( _purchasingCombo );
	}

	/// <summary>
	/// Gets the number of combos in this promo
	/// </summary>
	public int NumCombos { get { return _comboInfo.Length; } }

	/// <summary>
	/// Gets the actions of type in the promo.
	/// </summary>
    /// <param name="action">The action enum, e.g. PromoAction.ActionType.Unlock</param>
	/// <returns></returns>
	public PromoAction[] GetActionsOfType( PromoAction.ActionType action )
	{
		// This flattens the actions of every combo, so it needs ValidateActions to have run on all
		// of them; otherwise _promoActions is null and SelectMany throws.
		return 
			_comboInfo
			.SelectMany( ci => ci._promoActions)
			.Where( pa => pa._type == ( int ) action )
            .ToArray<PromoAction>();
	}


	/// <summary>
	/// Check if other promo is present in the same segment.
	/// Return true or false if the promos belongs to the same segment and
	/// other promo was triggered by the user.
	/// </summary>
	/// <returns></returns>
	public bool IsBlockedBySegment()
	{
		var persistedLog = PersistedDataLog.GetLog();
		PersistedDataLog.SegmentBlock segmentBlock = null;
		// A block applies only when it is held by a different promo id and its expiry is still
		// ahead, so the promo that set the block is never blocked by it.
		if (persistedLog.promoSegmentBlocks.TryGetValue(this._segmentName, out segmentBlock) && 
			this._id != segmentBlock.id &&
			System.DateTime.UtcNow < segmentBlock.dt)
		{
			FC.Debug.Log(String.Format("PromoID: '{2}' segment: '{0}' is blocked for {1:N0} minutes by '{3}'",
			                     this._segmentName,
			                     (segmentBlock.dt-DateTime.UtcNow).TotalMinutes,
			                     this._id,
			                     segmentBlock.id));
			return true;
		}
		return false;
	}
	/// <summary>
	/// Do housekeeping necessary after a promo is purchased (e.g. for consec_days promos, adds to the consec promo list for after login dialog, etc)
	/// </summary>
	public bool HandlePurchased()
	{
		if ( _promoType == PromoType.ConsecutiveDays )
		{
			var log = DataPersister.instance._data.consecPromoInfo != null ? DataPersister.instance._data.consecPromoInfo.ToList() : new List<ConsecPromoInfo>();
			// The same promo id may be stored only once in the consecutive-days list; a duplicate
			// purchase returns false and leaves the stored array unchanged.
			if ( log.Any( info => info._promoId == this._id ) )
			{
				FC.Debug.LogError( "Error Purchasing ConsecutiveDays promo: already claiming daily prizes from id : " + _id );
				return false;
			}
			// The whole array is rebuilt from a list and assigned back, because the persisted
			// field is an array and a null array counts as empty.
			var consecPromoInfo = new ConsecPromoInfo( _id, _comboInfo );
			log.Add( consecPromoInfo );
			DataPersister.instance._data.consecPromoInfo = log.ToArray();
		}
		return true;
	}

	#endregion

	#region Validation

	/// <summary>
	/// Validate the sale contains all necessary plugins to show it.
	/// </summary>
	public bool InitAndValidate()
	{
		//  trigger
		//      "auto" : Normal sale 
		//      "welcome": Sale popup after deposit
		//      "consecutive_days": Daily prize
		//      "ooc_no_tourney": Ready to Gamble in Out of Coins without tourney
		//      "ooc_tourney": Ready to Gamble in Out of Coins with tourney
		//      "bigwin": After a big win
		switch ( _trigger )
		{
			case "auto": 
				_triggerType = TriggerType.Auto; 
				break;
			case "welcome": 
				_triggerType = TriggerType.Welcome; 
				break;
			case "consecutive_days":
				_triggerType = TriggerType.ConsecutiveDays;
				break;
			case "ooc_no_tourney": 
				_triggerType = TriggerType.OocNoTourney; 
				break;
			case "ooc_tourney": 
				_triggerType = TriggerType.OocTourney; 
				break;
			case "bigwin": 
				_triggerType = TriggerType.Bigwin; 
				break;
			// An unknown trigger is only logged, and _triggerType keeps its previous value (Auto
			// by default); validation still carries on.
			default: 
				FC.Debug.LogError( "PromoInfo: trigger not supported: " + _trigger ); 
				break;
		}
		// Promo type
		switch (_type)
		{
			case "sale":
				_promoType = PromoType.Sale;
				break;
			case "event":
				_promoType = PromoType.Event;
				break;
			case "store":
				_promoType = PromoType.Store;
				break;
			case "gift":
				_promoType = PromoType.Gift;
				break;
			case "consec_days":
				_promoType = PromoType.ConsecutiveDays;
				break;
			// An unknown type is only logged, and _promoType keeps its previous value (Sale by
			// default), so such a promo is then checked as a sale.
			default:
				FC.Debug.LogError ("PromoInfo: type not supported: " + _type);
				break;
		}

		// One failing combo rejects the whole promo, and the combos after it are not parsed, so
		// their _promoActions stay unset.
		for ( int i = 0; i < _comboInfo.Length; i++ )
		{
			var combo = _comboInfo[i];
			
			// Validate the actions for this combo
			if ( !combo.ValidateActions( _id ) )
			{
				return false;
			}

			// Some extra validation based on promo type
			if (_promoType == PromoType.Gift)
			{
				// The gift is cached on the combo and keyed by the promo id, so the gift checked
				// here is the same object ClaimGift later marks.
				var gift = combo.GetOrCreateGift( _id );
				// if this is a promo gift, and it's already claimed, we don't need to use it
				if ( !FreeGiftManager.instance.IsGiftClaimable( gift, false ) )
				{
					FC.Debug.Log("PromoInfo: Ignoring gift promo " + _id + ". Gift already claimed.");
					return false;
				}
			}
			else if ( _promoType == PromoType.ConsecutiveDays )
			{
				var log = DataPersister.instance._data.consecPromoInfo;
				// if this is a consec_days promo (like daily prizes), and it's already claiming, we don't need to use it
				if ( log != null && log.Any( info => info._promoId == this._id ) )
				{
					FC.Debug.Log( "PromoInfo: Ignoring consec_days promo " + _id + ". Already collecting daily prizes from this promo." );
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Returns the time (if needed, capped by the promo end time) that we should show
	/// the promo for.
	/// </summary>
	/// <returns>DateTime object</returns>
	public DateTime GetPromoInstanceDisplayEndTime( DateTime lastTriggerTime )
	{
		return GetTimeCappedByEnd( lastTriggerTime, _promoTime );
	}
	/// <summary>
	/// Returns the time (if needed, capped by the promo end time) that we should
	/// trigger a promo for the next time, after the first time has passed the trigger delay.
	/// </summary>
	/// <returns>DateTime object</returns>
	public DateTime GetPromoInstanceTriggerEndTime( DateTime lastTriggerTime )
	{
		return GetTimeCappedByEnd( lastTriggerTime, _triggerTime );
	}
	/// <summary>
	/// Technically, incomplete code, as it only takes minutes as a double value right now.
	/// </summary>
	/// <param name="lastTriggerTime"></param>
	/// <param name="minutes"></param>
	/// <returns></returns>
	private DateTime GetTimeCappedByEnd( DateTime lastTriggerTime, double minutes )
	{
		// The cap applies only while the end date is still in the future. For example, a trigger
		// at 10:00 plus 90 minutes is 11:30, and an end of 11:00 caps it to 11:00; once the end
		// date has passed, the uncapped 11:30 is returned.
		if ( this._endDateUTC > DateTime.UtcNow && lastTriggerTime.AddMinutes( minutes ) > this._endDateUTC )
		{
			return this._endDateUTC;
		}
		return lastTriggerTime.AddMinutes( minutes );
	}
	/// <summary>
	/// Checks the current DateTime.UtCNow against the last Promo Trigger Time of this
	/// Promo.
	/// </summary>
	/// <param name="lastTriggerTime"></param>
	/// <returns></returns>
	public bool TimeForRetrigger( DateTime lastTriggerTime )
	{
		// Strictly after: at exactly last trigger plus _retriggerTime minutes, a retrigger is not
		// yet allowed.
		return lastTriggerTime.AddMinutes( _retriggerTime ) < DateTime.UtcNow;
	}

	/// <summary>
	/// Check if the sale is a sku or coin store promo.
	/// If we don't have a sku, then we have a coin store promo.
	/// </summary>
	public bool IsSalePromo()
	{
		// Only the first combo decides this, and an empty _comboInfo throws.
		return _comboInfo[0]._sku.IsNotEmpty();
	}

	/// <summary>
	/// Check if the promo is for the coin store.
	/// </summary>
	public bool IsCoinStorePromo()
	{
		return _iapPackageData != null && _iapPackageData.Length > 0;
	}

	/// <summary>
	/// Get the promo's unique id for server validation.
	/// /// </summary>
	public string GetUniqueId()
	{
		// For example, segment "A" and id "X" give "A-X".
		return string.Format( "{0}-{1}", _segmentName, _id );
	}

	/// <summary>
	/// Check if the promo is still within its date range and
	/// it hasn't been already triggered by the user within the
	/// promo trigger's retrigger time.
	/// </summary>
	public bool IsCurrentlyActivePromo()
	{
		var persistedLog = PersistedDataLog.GetLog();
		DateTime lastTriggerTime;
		bool isTriggeredByUser = persistedLog.seenPromoLog.TryGetValue(_id, out lastTriggerTime);

		// A promo seen before stays hidden only when its retrigger delay has not passed and its
		// display window has also closed. Inside either window it falls through to the date
		// checks.
		if ( isTriggeredByUser )
		{
			bool isNeedRetrigger = TimeForRetrigger( lastTriggerTime );
			if (!isNeedRetrigger)
			{
				var displayPromoTime = GetPromoInstanceDisplayEndTime(persistedLog.seenPromoLog[_id]);
				if (displayPromoTime < DateTime.UtcNow)
				{
					return false;
				}
			}
		}
		return IsCurrentlyValidPromo();
	}

	/// <summary>
	/// Check if the promo is still within its date range.
	/// </summary>
	public bool IsCurrentlyValidPromo()
	{
		var isActive = true;
		// A forced promo returns true before the date, VIP and SKU checks, so it also skips the
		// single-combo fallback below and _comboInfo can stay null.
		if (PromoManager.instance.IsForcedPromo(this))
		{
			return true;
		}
		if ( _startDateUTC > DateTime.UtcNow )
		{
			isActive = false;
		}

		// Dates within the first month after DateTime.MinValue count as "no end date", so an end
		// date left at the default never expires the promo; only a real end date in the past
		// deactivates it.
		if ( _endDateUTC > new DateTime().AddMonths(1) && _endDateUTC < DateTime.UtcNow )
		{
			isActive = false;
		}

		// The VIP level match ignores case, and an empty level or "All" reaches every VIP level.
		if (!string.IsNullOrEmpty(_vipLevel) && _vipLevel != "All" && _vipLevel.ToLower() != Brain.instance._vipManagerModel.GetCurrentVipLevelName().ToLower())
		{
			isActive = false;
		}
		
		// Without combos, build a single combo from the promo's own values
		if ( _comboInfo == null )
		{
			_comboInfo = new ComboInfo[ 1 ];
			_comboInfo[ 0 ] = new ComboInfo
			{
				_sku = this._sku,
				_coinAmount = this._coinAmount,
				_expAmount = this._expAmount,
				_keyAmount = this._keyAmount,
				_vipPoints = this._vipPoints
			};
		}

		for ( int i = 0; i < _comboInfo.Length; i++ )
		{
			// Combos without a SKU are coin-store combos and skip SKU validation. Every invalid
			// SKU is logged, not only the first.
			if ( _comboInfo[ i ]._sku.IsNotEmpty() && !IAPManager.instance.IsValidSku( GetSku( i ) ) )
			{
				FC.Debug.LogError( "PROMO WITH INVALID SKU THROWN OUT! " + _id + " Sku: " + _comboInfo[i]._sku );
				isActive = false;
			}
		}

		return isActive;
	}

	public override string ToString()
	{
		return string.Format("{0} {1}", _id, _coinStoreName);
	}

	#endregion

	/// <summary>
	/// This is used as a parameter to Promo.cs and SaleWindow.cs (particularly CycleSale)
	/// to switch between two different sets of these parameters. This lets us overload a
	/// simple single set of methods to work with all combos, but adding complications will
	/// require more checks... simple system for now.
	/// </summary>
	public class ComboInfo
	{
		public double _coinAmount;          // How much coins this will give
		public double _expAmount;           // How much xp this will give
		public int _keyAmount;              // How many tower keys this will give
		public int _vipPoints;              // How many vip points
		public string _sku;                 // Our SKU id
		public string _strikeThrough;       // What we want the pre-strikethrough SKU cost to display as
		public int _bonusPercent;			// What percent bonus per $1 bought
		public string _actions;             // This is cmd stuff we'll want to send whenever as needed

		// Which actions do we take when bought?
		public PromoAction[] _promoActions;

		// Do we have this promo as a gift?
		private FreeGifts _gift;

		/// <summary>
		/// Validates that the actions are formed correctly and they actually exist on this client.
		/// </summary>
		/// <param name="promoId">The Id of the promo in which these combos reside.</param>
		/// <returns></returns>
		public bool ValidateActions( string promoId )
		{
			// Split always yields at least one entry, so a promo with no '|' gets a single action
			// built from the whole string. A null _actions throws here.
			var localActions = _actions.Split('|');
			_promoActions = new PromoAction[localActions.Length];
			for(int i = 0; i < localActions.Length; i++)
			{
				_promoActions[i] = new PromoAction(promoId, localActions[i]);
			}

			for(int i = 0; i < _promoActions.Length; i++)
			{
				if(!_promoActions[i].IsValid())
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Trigger the actions contained within this promocombo, like Unlock Super Outback or whatnot.
		/// </summary>
		public void TriggerActions()
		{
			for(int i = 0; i < _promoActions.Length; i++)
			{
				_promoActions[i].TriggerAction();
			}
		}

		/// <summary>
		/// Get the FreeGift object for this promo, or create a new one if this has never been claimed.
		/// </summary>
		public FreeGifts GetOrCreateGift( string giftGuid )
		{
			if ( _gift == null )
			{
				// The quantity truncates the double coin amount to a whole number, e.g. 2500.9
				// becomes 2500. A negative amount does not fit in ulong.
				_gift = new FreeGifts
				{
					giftGuid = giftGuid,
					giftSource = "promo",
					prizeId = 1001,
					quantity = (ulong)_coinAmount,
					isPermanent = true
				};
			}
			return _gift;
		}

		/// <summary>
		/// Claim this prize if it exists (mark it as claimed via setting claimed to true).
		/// </summary>
		/// <returns>true if claimed, false if we never created a gift in the first place.</returns>
		public bool ClaimGift()
		{
			// The gift only exists after GetOrCreateGift, which InitAndValidate calls for Gift
			// promos; for other promos this returns false.
			if ( _gift == null )
			{
				FC.Debug.LogError( "null gift in promo" );
				return false;
			}
			_gift.ClaimPromoGift();
			return true;
		}
		
		public string GetFullSku()
		{
			return "" + _sku;
		}

		public string GetFullStrikeThrough()
		{
			return "" + _strikeThrough;
		}

		public override string ToString()
		{
            return String.Format("Coin Amount: {0:N0}, Exp Amount: {1:N0}, Keys: {2}, Vip Points: {3}, Sku: {4}, Strikethrough: {5}, Bonus Percent: {6}%, Actions: {7}",
				_coinAmount,
				_expAmount,
				_keyAmount,
				_vipPoints,
				_sku,
				_strikeThrough,
				_bonusPercent,
				_actions);
		}
	}

}

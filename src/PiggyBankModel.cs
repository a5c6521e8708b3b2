using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PiggyBankInfo
{
    /// <summary>
    /// The price of purchasing this level of the Piggy Bank in dollars.
    /// </summary>
    public string s;     //sku
    /// <summary>
    /// The amount of vip points to award for purchasing this level of the Piggy Bank
    /// </summary>
    public int v;        //vipPoints

    /// <summary>
    /// The minimum coin total of the Piggy Bank at this level.
    /// </summary>
    public double b;     //minCoins

    /// <summary>
    /// Whether or not the player should be rewarded by using logic that implements an OOC mode. 
    /// </summary>
    public bool o;       //oocLogic

    /// <summary>
    ///  Whether or not the Piggy Bank vip points should scale based on the value.
    /// </summary>
    public bool c;       //scaleVipPoints

    /// <summary>
    /// The OOC payout multiplier, if the OutOfCoins logic is used, the player will be rewarded this multiplier number of coins for betting.
    /// </summary>
    public float m;      //oocCoinMultiplier, multiply coins by this if OCC

    /// <summary>
    /// Determines if this piggy bank's coin rewarding behavior(reward coins for payers) should use the OOC logic path.  
    /// </summary>
    public bool p;       //OOCLogicForPayers

    /// <summary>
    /// The progress cap levels determine how the player should be rewarded.
    /// Each cap sets the percentage of each bet that is added while the coin total stays below it.
    /// </summary>
    public List<CapBetPercentPair> r;   //progressCaps
}

public class CapBetPercentPair
{
    /// <summary>
    ///  The upper limit for the bet percentage that will give a player a certain amount of coins.  
    /// </summary>
    public double c;     //capValue

    /// <summary>
    /// The percentage of each bet that the player is awarded while betting.  
    /// </summary>
    public float bP;    //betPercentage
}

public class PiggyBankModel
{
    private const string SKU_PREFIX = "bank";

    /// <summary>
    /// The contents of the tuning data which pertain to this instance of the Piggy Bank,
    /// these values get set by <see cref="PiggyBankModel.GotTuningData"/>
    /// </summary>
    public static PiggyBankInfo _currentLevelInfo;

    private PersistedData _pd;

    /// <summary>
    /// The percentage of each bet that the player is awarded while betting.  
    /// </summary>
    private float _currentBetPercent = 0f;

    /// <summary>
    /// The index of the progress cap that the coin total is currently below.
    /// </summary>
    private int _currentCapLevel = 0;

    /// <summary>
    /// represents the bet percent cap value which will change to the next bet percent cap when this value is surpassed.
    /// This value is the cap value of the current CapBetPercentPair.
    /// </summary>
    private double _nextLevelCap = 0;

    private bool _needsTuningData = true;

    public PiggyBankModel()
    {
        DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
        TuningDataManager.instance.AddOnGotTuningDataCallback(OnTuningDataLoaded);

        // Level info is held in a static, so a model created after tuning data arrived applies it
        // at once.
        if (_needsTuningData && _currentLevelInfo != null)
        {
            GotTuningData(_currentLevelInfo);
        }
    }

    public double PiggyBankCoinTotal
    {
        get
        {
            return _pd.piggyBankTotal;
        }
    }

    public string CurrentPurchaseSku
    {
        get
        {
            // Dots in the dollar string become underscores after the prefix, e.g. "4.99" gives
            // "bank4_99".
            return SKU_PREFIX + _currentLevelInfo.s.Replace(".", "_");
        }
    }

    public string CurrentDollarValue
    {
        get
        {
            return _currentLevelInfo.s;
        }
    }

    public float CurrentVipPointsForPurchase
    {
        get
        {
            return _currentLevelInfo.v * Brain.instance._vipManagerModel.GetCurrentVipPointMultiplier();
        }
    }

    public bool UseOocLogic
    {
        get
        {
            return _currentLevelInfo.o;
        }
    }

    public bool UseOOCLogicForPayers
    {
        get
        {
            return _currentLevelInfo.p;
        }
    }

    public float CurrentOocMultiplier
    {
        get
        {
            return _currentLevelInfo.m;
        }
    }

    public bool IsPiggyBankDataReady
    {
        get
        {
            return _currentLevelInfo != null && TuningDataManager.instance != null && TuningDataManager.instance._tuningDataDownloaded;
        }
    }

    private void OnDataLoaded(PersistedData pd)
    {
        _pd = pd;
        _needsTuningData = true;
        // Loading new save data clears the level info, so tuning must be applied again against the
        // new totals.
        _currentLevelInfo = null;
    }

    private void OnTuningDataLoaded(TuningData data)
    {
        if (data != null && data._piggyBankSkus != null)
        {
            for (int i = 0; i < data._piggyBankSkus.Count; i++)
            {
                if (!data._piggyBankSkus[i].Contains(string.Empty))
                {
                    data._piggyBankSkus[i] = string.Empty + data._piggyBankSkus[i];
                }
            }
        }
    }

    /// <summary>
    /// Resets the coin total and as a result the piggy bank progress toward it's cap back to 0, and increments the total piggy breaks amount.
    /// The current level info is cleared and new tuning data is needed.
    /// </summary>
    public void PiggyBankPurchased()
    {
        _pd.piggyBankBreaks++;
        _pd.piggyBankTotal = 0;

        _needsTuningData = true;
        _currentLevelInfo = null;
    }

    /// <summary>
    /// Applies new piggy bank tuning data, raising the coin total to the level's minimum and recalculating the bet percentage.
    /// </summary>
    /// <param name="info">The piggy tuning data.</param>
    public void GotTuningData(PiggyBankInfo info)
    {
        _currentLevelInfo = info;

        // Raising the total to the level minimum happens before the rate lookup, so the rate
        // matches the raised total.
        if (_pd.piggyBankTotal < _currentLevelInfo.b)
        {
            _pd.piggyBankTotal = (ObscuredDouble)_currentLevelInfo.b;
        }

        CalculateBetPercent();

        _needsTuningData = false;

        if (PiggyBankWindow.instance != null)
        {
            PiggyBankWindow.instance.SetUpUi();
        }
    }

    public bool ShouldGetTuningData()
    {
        return _needsTuningData;
    }

    public void GivePiggyBankCoinsForBet(float betAmount)
    {
        PersistedData pd = _pd;
        // The share is worked out in float before widening to double, e.g. a bet of 1000 at 0.05
        // adds 50 coins.
        pd.piggyBankTotal += (double)(betAmount * _currentBetPercent);

        // The bet percentage is recalculated only when the total passes the current cap, and never
        // once the last cap level is reached.
        if (_pd.piggyBankTotal > _nextLevelCap)                                                                      
        {
            if (_currentCapLevel != _currentLevelInfo.r.Count - 1)                                                  

            {
                CalculateBetPercent();
            }
        }
    }

    private void CalculateBetPercent()
    {
        // The caps are read as ascending: the first cap above the total sets the rate, so caps of
        // 1000 and 5000 with a total of 2000 pick the second.
        for (int i = 0, len = _currentLevelInfo.r.Count; i < len; i++)                   
        {
            if (_currentLevelInfo.r[i].c > _pd.piggyBankTotal)
            {
                _currentCapLevel = i;
                _currentBetPercent = _currentLevelInfo.r[i].bP;
                _nextLevelCap = _currentLevelInfo.r[i].c;
                return;
            }
        }

        // A total at or past every cap keeps the last pair's rate; an empty cap list would throw
        // here.
        _currentCapLevel = _currentLevelInfo.r.Count - 1;
        _currentBetPercent = _currentLevelInfo.r[_currentLevelInfo.r.Count - 1].bP;
        _nextLevelCap = _currentLevelInfo.r[_currentLevelInfo.r.Count - 1].c;
    }

    public int CalculateCoinValue()
    {
        List<IAPPackageData> sortedPackageData = new List<IAPPackageData>();

        Promo coinPromo = PromoManager.instance.GetCoinStorePromo();

        IAPPackageData[] packageData = coinPromo != null ? coinPromo._info._iapPackageData : IAPManager.instance._packageData;

        for (int i = 0, len = packageData.Length; i < len; i++)
        {
            sortedPackageData.Add(packageData[i]);

            if (coinPromo != null)
            {
                // With a coin promo active, the promo packages are flagged so no extra multiplier
                // is added to them.
                sortedPackageData[i].noMultiplier = true;
            }
        }

        sortedPackageData.Sort(IAPScreen.SortPackagesFromHighToLow);

        // The last entry after the high-to-low sort is the cheapest package and serves as the
        // baseline price.
        IAPPackageData iapPackageData = sortedPackageData[sortedPackageData.Count - 1];
        double usdPrice;

        if (_currentLevelInfo.c)
        {
            VipManagerModel vipManager = Brain.instance._vipManagerModel;

            float usdPriceForPackage = IAPManager.instance.GetUsdPriceForSku(iapPackageData.sku);
            double currentPackageAmount = iapPackageData.FinalCoinAmount(vipManager);

            int index = sortedPackageData.Count - 1;

            if (currentPackageAmount < _pd.piggyBankTotal)
            {
                // Searches from the largest package down for the first package whose coins do not
                // exceed the bank total.
                for (int i = 0, len = sortedPackageData.Count; i < len; i++)
                {
                    double tempAmount = sortedPackageData[i].FinalCoinAmount(vipManager);

                    if (tempAmount <= _pd.piggyBankTotal)
                    {
                        usdPriceForPackage = IAPManager.instance.GetUsdPriceForSku(sortedPackageData[i].sku);
                        currentPackageAmount = tempAmount;
                        index = i;
                        break;
                    }
                }
            }

            // Inside the interpolation branch, index - 1 is the next larger package; the
            // largest-package price check keeps index from being 0.
            if (currentPackageAmount > _pd.piggyBankTotal || usdPriceForPackage == IAPManager.instance.GetUsdPriceForSku(sortedPackageData[0].sku))
            {
                usdPrice = usdPriceForPackage / currentPackageAmount;
            }
            else
            {
                double creditAmountHigh = sortedPackageData[index - 1].FinalCoinAmount(vipManager);
                double creditAmountDiff = creditAmountHigh - currentPackageAmount;

                // Where the total sits between the two packages: a total of 150 between packages
                // of 100 and 200 gives 0.5.
                double piggyDiff = (_pd.piggyBankTotal - currentPackageAmount) / creditAmountDiff;
                double priceDiff = IAPManager.instance.GetUsdPriceForSku(sortedPackageData[index - 1].sku) - usdPriceForPackage;

                // The dollar value is interpolated between the two prices, e.g. 0.5 of the way
                // from 5 to 10 rounds to 8.
                return Mathf.RoundToInt((float)(piggyDiff * priceDiff + usdPriceForPackage));
            }
        }
        else
        {
            // Without scaling, the cheapest package's price per base coin values every coin in the
            // bank.
            usdPrice = IAPManager.instance.GetUsdPriceForSku(iapPackageData.sku) / iapPackageData.baseCreditAmount;
        }

        return (int)Math.Round(usdPrice * _pd.piggyBankTotal);
    }
}

/*
 * Picks and applies dynamic tuning rules on every slot machine spin. The constructor subscribes
 * GotSpin to the spin event. On each spin, GetNewDynamicTuning skips free or special spins, then
 * tests the static _tuning array in order and activates the first rule that is valid. The static
 * array and the static instance are shared by everything, so tuning data that arrives before the
 * manager is built is still used. The class also has helpers for time played and money spent, and
 * a simulation routine that writes force-odds statistics to a file.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.IO;
using DG.Tweening;
using FC;

public class DynamicTuningManager
{
    private bool _firstSpin = true;
    public int _spinsSincePurchase;
    Brain _brain;

    public static DynamicTuning[] _tuning;

    public static DynamicTuningManager instance;

    public DynamicTuningManager(Brain brain)
    {
        // Registering with the spin event here means GotSpin runs for every spin from now on.
        instance = this;
        _brain = brain;
        _brain._slotMachineModel._onSlotMachineSpin += GotSpin;

        if (_tuning != null)
        {
            GotTuningData(_tuning);
        }
        else
        {
            // An empty array, not null, so the loop in GetNewDynamicTuning finds nothing without a
            // null path.
            _tuning = new DynamicTuning[0];
        }
    }

    public float _timeSinceSessionStart
    {
        // Time.time is the number of seconds since the game started.
        get { return UnityEngine.Time.time; }
    }


    /// <summary>
    /// Null or empty input leaves the current _tuning unchanged. It does not clear it.
    /// </summary>
    public void GotTuningData(DynamicTuning[] dynamicTuning)
    {
        int len = dynamicTuning == null ? 0 : dynamicTuning.Length;
        if (len > 0)
        {
            FC.Debug.Log(string.Format("DynamicTuning: GotDynamicTuning! ({0})", len));
            _tuning = dynamicTuning;
        }
        else
            FC.Debug.Log("DynamicTuning: No dynamic tuning!");
    }

    void RunDynamicTuningSimulation()
    {
        SymbolCollectionManagerModel symModel = Brain.instance._slotMachineModel._symbolCollectionManagerModel;
        StringBuilder sb = new StringBuilder();
        StringBuilder sb2 = new StringBuilder();

        int runs = ReelSpinManager.instance._dynamicTuningManagerSimRuns;

        double totalSims = 0;
        double cacheMisses = 0;
        double timeMS = 0;
        double prob = 0;
        // Runs ForceOddsSim once for each value from the Min setting up to, but not including, the
        // Max setting. The totals passed by ref add up across iterations, but timeMS is reset each
        // time.
        for (int i = ReelSpinManager.instance._dynamicTuningManagerSimMin; i < ReelSpinManager.instance._dynamicTuningManagerSimMax; i++)
        {
            timeMS = 0;
            prob = symModel.ForceOddsSim(i, runs, true, ref totalSims, ref cacheMisses, ref timeMS);
            sb2.AppendLine(i + "\t" + prob.ToString("N2") + "\t" + timeMS.ToString("N2") + "\t" + runs);
        }

        // The percent figure divides cache misses by total sims. For example, 5 misses in 1000
        // sims logs 0.5000.
        FC.Debug.LogError("Sims: " + totalSims + " Caches: " + cacheMisses + " Percent: " + (cacheMisses / totalSims * 100d).ToString("N4"));

        File.WriteAllText("C:/Melronor/ClassicSlots-assets/UnityProject/FairyTaleSlots/crap.txt", sb2.ToString());
    }

    public static bool ShouldApplyDynamicTuning()
    {
        return !SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins && !SlotMachine.instance.IsSpecialSpinning();
    }

    DynamicTuning GetNewDynamicTuning()
    {
        if (ShouldApplyDynamicTuning() == false)
        {
            return null;
        }

        if (_tuning != null)
        {
            double betAmount = _brain._slotMachineModel.GetBetAmount(false);

            // Array order sets the priority. The first entry that passes wins. Because IsValid
            // rolls a random number, a later entry is tested only after every earlier one fails
            // its checks or its roll.
            for (int i = 0, len = _tuning.Length; i < len; i++)
            {
                if (_tuning[i].IsValid(betAmount))
                    return _tuning[i];
            }
        }

        return null;
    }

    void GotSpin(int spins)
    {
        DynamicTuning dynTune = GetNewDynamicTuning();
        if (dynTune != null)
        {
            string logOut = "Dynamic Tuning: Applying tuning: " + dynTune.ToString();
            FC.Debug.Log(logOut);
            dynTune.Activate();
        }
    }



    public float _usdSpentToday
    {
        get
        {
            return IAPManager.instance._USDSpendToday;
        }
    }

    public float _usdSpentTotal
    {
        get
        {
            PersistedData pd = _brain._pd;
            // Adds up purchase count times USD price for each SKU. For example, 2 purchases at
            // 4.99 give 9.98. With no purchases, the total is 0.
            if (pd.purchasedSkus != null && pd.purchasedSkus.Count > 0)
            {
                float dollars = 0;
                foreach (KeyValuePair<string, int> purchased in pd.purchasedSkus)
                {

                    float price = IAPManager.instance.GetUsdPriceForSku(purchased.Key);
                    dollars += ((float)purchased.Value * price);
                }
                return dollars;

            }

            return 0;
        }
    }
}

/*
 * One-off updates to PersistedData: convert old theme identifiers to names, move the last day
 * played back one day, and cap the piggy bank total.
 */
using UnityEngine;

public static class Migrations
{
    public static void UpdateLastPlayedAndUnlockedThemes(PersistedData data)
    {
        var hashSet = new System.Collections.Generic.HashSet<string>();
        foreach (string theme in data.unlockedMachines)
        {
            int num = -1;
            // Numeric entries from 0 to 11 become the name of the matching legacy enum value.
            // Other numbers are dropped, and non-numeric names are kept as they are. The HashSet
            // removes duplicates, for example when an old number and its name are both stored.
            if (int.TryParse(theme, out num))
            {
                if (num >= 0 && num < 12)
                {
                    SlotMachineThemeTypeLegacy machineThemeTypeLegacy = (SlotMachineThemeTypeLegacy)num;
                    string machineTheme = machineThemeTypeLegacy.ToString();
                    hashSet.Add(machineTheme);
                }
            }
            else
            {
                hashSet.Add(theme);
            }
        }

        // The old collection is replaced as a whole, not edited in place.
        data.unlockedMachines = hashSet;
    }

    public static void UpdateLastDayPlayed(PersistedData data)
    {
        if (HelperMethods.IsSet(data.lastDayPlayed))
        {
            // Runs only when the date is set, so an unset date does not move.
            data.lastDayPlayed = data.lastDayPlayed.AddDays(-1);
        }
    }

    //setting the value in one go so obscured class will not be reset
    public static void ResetPiggyBankToMaxInt(PersistedData data)
    {
        if (data.piggyBankTotal > int.MaxValue)
        {
            // The sum is done in long so that int.MaxValue + 1 (2147483648) does not overflow an
            // int.
            data.piggyBankTotal =
                (CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble) (double) ((long) int.MaxValue + 1);
        }
    }
}

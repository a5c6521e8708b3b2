/*
 * Prize wheel contract: initialize prizes, set winning slices, hide, and signal completion with a
 * double.
 */
using System;

public interface iWheel
{
    event Action<double> OnAllSpinsComplete;

    void Init(double[] prizes, bool show = true);

    void SetWinningSlice(int[] sliceIndex);

    void Hide();

    bool WillAnimatePrizeAmounts();
}

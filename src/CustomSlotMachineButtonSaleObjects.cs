using System;

/// <summary>
/// The sale parts of the machine's buy-credits button: while a coin store sale runs, each shows the
/// sale's percent and countdown.
/// </summary>
[Serializable]
public class CustomSlotMachineButtonSaleObjects
{
    public BuyCreditsSaleButton[] _saleButtons;

    public void SetUpSaleInfo(PromoInfo info)
    {
        for (int i = 0; i < _saleButtons.Length; i++)
        {
            if (_saleButtons[i] != null)
            {
                _saleButtons[i].SetSaleInfo(info);
            }
        }
    }
}

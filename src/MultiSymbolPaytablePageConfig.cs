/// <summary>
/// Serializable settings for one paytable page that shows several symbols together, with their
/// spacing, top padding and optional group payouts.
/// </summary>
[System.Serializable]
public class MultiSymbolPaytablePageConfig
{
	public SymbolValue[] _symbolsForMultiSymbolPage;
	public Symbol.PaytableHints _paytableInfoForMultiSymbolPage;
	public float _customSymbolSpacingOnMultiSymbolPage;
	public int _customTopPaddingOnMultiSymbolPage;
	public bool _showGroupPayouts;
	public string _groupName;
}

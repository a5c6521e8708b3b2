/// <summary>
/// Clawback change record for a gift, with tournament flag and price.
/// </summary>
public class PersistedDataChangeInfoClawback: PersistedDataChangeInfoBase {
	public FreeGifts _gift;
	public bool _isTournament;
	public float _usdPrice;
	
	public PersistedDataChangeInfoClawback() {
		_isAsync = false;
	}
}

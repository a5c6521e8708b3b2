/// <summary>
/// Level-up change record carrying tournament data and a pending-collection-item key.
/// </summary>
public class PersistedDataChangeInfoLevelUp: PersistedDataChangeInfoBase {
	public const string KEY_PENDING_COLLECTION_ITEM = "pdcv_levelup_pending_collection_item";

	public Tournament _tournamentData;

	public PersistedDataChangeInfoLevelUp() {
		_isAsync = false;
	}
}

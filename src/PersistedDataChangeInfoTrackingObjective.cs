/// <summary>
/// Change record holding one tracking objective id, processed synchronously.
/// </summary>
public class PersistedDataChangeInfoTrackingObjective: PersistedDataChangeInfoBase {
	public new const int TRACKING_OBJECTIVE_FACEBOOK_CONNECTED = 700;

	public int objective;

	public PersistedDataChangeInfoTrackingObjective() {
		_isAsync = false;
	}
}

/// <summary>
/// Change record holding how many friends were invited, processed synchronously.
/// </summary>
public class PersistedDataChangeInfoFacebookInvite : PersistedDataChangeInfoBase {
	public int friendsInvited;

    public PersistedDataChangeInfoFacebookInvite() {
        _isAsync = false;
    }
}

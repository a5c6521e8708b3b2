/// <summary>
/// Base for the records sent to the server for saved player changes.
/// </summary>
public class PersistedDataChangeInfoBase {
	/// <summary>
	/// Result codes; only RESULT_SUCCESS is zero, the others are negative.
	/// </summary>
	public const int RESULT_UNSET = -5;
	public const int RESULT_OOS = -4;
	public const int RESULT_RETRY = -3;
	public const int RESULT_SUCCESS = 0;
	
	public bool _isAsync;
	public ulong _cid;   // transient client side change to help monitor the process of this object
	public string _userData;  // data that can be set by other code to identify this change

	public virtual void PrepareChange() {}
}

/*
 * Shows a full-screen dialog whose retry asks RemoteSaves to register a GUID, then hides the
 * dialog when that finishes.
 */
using UnityEngine;

public class DeviceGuidConflictDialog : FullScreenWindow {

	public static DeviceGuidConflictDialog instance;

	public DeviceGuidConflictDialog () {
	}

	public override void Awake()	{
		instance = this;
		base.Awake();
	}

	protected override bool Advance()	{
		return true;
	}

	bool _registering = false;
	public override void Start () {
		_registering = false;
		base.Start ();
		DoneLoading();
	}

	public void Retry() {
		// Ignores repeat taps while a request is pending; the flag resets only in Start.
		if (!_registering) {
			_registering = true;
			RemoteSaves.instance.RegisterGuid(OnDoneRegistering);
		}
	}

	private void OnDoneRegistering() {
		Hide(true);
	}
}

/*
 * Routes tracking events while isEnabled is true. Each event goes to TrackingEventManager unless
 * the caller passes false, and is also logged as a Facebook purchase when its mmpName is "IAP".
 */
using UnityEngine;

public static class TrackingEngine {
	private static bool _initialized = false;

	public static bool isEnabled = true;

	public static bool isSandbox = true;

	private static void InitTokens() {
		_initialized = true;
	}

	public static void UploadEvent(TrackingEvent e, bool sendToOurTrackingSystem = true) {
		if (!isEnabled)
			return;

		if (!_initialized)
			InitTokens();

		if (sendToOurTrackingSystem)
			TrackingEventManager.UploadUserEvent(e);

		if (!string.IsNullOrEmpty(e.mmpName)) {
			if (e.mmpName == "IAP")
				SocialNetworkFacebook.LogPurchase(e);
		}
	}
}

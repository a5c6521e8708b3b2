// Stand-in for Unity's UnityEngine.iOS.Device: the store-review prompt, which the player here (an
// Android build) does not have, so the request is logged and answers false as Unity does off iOS.
using System;

namespace UnityEngine.iOS
{
    public static class Device
    {
        public static bool RequestStoreReview()
        {
            Debug.Log("Device.RequestStoreReview: not available on " + Application.platform);
            return false;
        }
    }
}

// Stand-in for the Facebook SDK's FB class (Facebook.Unity.FB): initialised after Init and always
// signed out. A log-in answers cancelled, every Graph API call, request or app-link look-up answers an
// error, each on a later frame; app events and purchases are logged and kept in FB.appEvents.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        const string SIGNED_OUT = "Not signed in to Facebook.";

        public class AppEvent
        {
            public string name;
            public float? valueToSum;
            public Dictionary<string, object> parameters;
        }

        public static readonly List<AppEvent> appEvents = new List<AppEvent>();

        static FacebookReplies _replies;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            // Fixed at false in this stub, unlike the Facebook SDK, where it turns true once a
            // log-in succeeds.
            get { return false; }
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            Reply(() => onInitComplete?.Invoke());
        }

        public static void ActivateApp()
        {
            LogAppEvent("fb_mobile_activate_app");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // No log-in screen opens in this stub; the SDK shows Facebook's log-in dialog before
            // it calls back.
            Reply(() => callback?.Invoke(new FacebookResult(true, null)));
        }

        /// <summary>Nobody is ever signed in here, so there is nothing to sign out.</summary>
        public static void LogOut()
        {
            Debug.Log("FB: log out");
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Debug.Log("FB: " + method + " " + query + ": " + SIGNED_OUT);
            Reply(() => callback?.Invoke(new FacebookResult(false, SIGNED_OUT)));
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Reply(() => callback?.Invoke(new FacebookResult(false, SIGNED_OUT)));
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            Reply(() => callback?.Invoke(new FacebookResult(false, "No app link.")));
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("FB: app event " + logEvent + (valueToSum.HasValue ? " " + valueToSum : ""));
            // Events stay in appEvents and the log only, unlike the SDK, which sends app events to
            // Facebook.
            appEvents.Add(new AppEvent { name = logEvent, valueToSum = valueToSum, parameters = parameters });
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            var withCurrency = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
            withCurrency[AppEventParameterName.Currency] = currency ?? "USD";
            LogAppEvent("fb_mobile_purchase", logPurchase, withCurrency);
        }

        /// <summary>Runs the answer on a later frame than this one.</summary>
        static void Reply(Action answer)
        {
            if (_replies == null)
            {
                var go = new GameObject("FacebookReplies");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _replies = go.AddComponent<FacebookReplies>();
            }
            _replies._answers.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
        }

        internal class FacebookReplies : MonoBehaviour
        {
            internal readonly List<KeyValuePair<int, Action>> _answers = new List<KeyValuePair<int, Action>>();

            void Update()
            {
                var due = _answers.FindAll(a => a.Key < Time.frameCount);
                _answers.RemoveAll(a => a.Key < Time.frameCount);
                foreach (var answer in due)
                    answer.Value();
            }
        }
    }
}

// Stand-in for the Helpshift support SDK (Helpshift.HelpshiftSdk): the FAQ and conversation screens
// are logged and kept in `shown`; no support agent answers here, so there are no unread messages.
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        static HelpshiftSdk _instance;

        /// <summary>What was opened, with the options it was opened with, oldest first.</summary>
        public readonly List<KeyValuePair<string, Dictionary<string, object>>> shown = new List<KeyValuePair<string, Dictionary<string, object>>>();

        public static HelpshiftSdk getInstance()
        {
            if (_instance == null)
                _instance = new HelpshiftSdk();
            return _instance;
        }

        public void install(string apiKey, string domainName, string appId)
        {
            Debug.Log("Helpshift: installed for " + domainName);
        }

        public void showFAQs(Dictionary<string, object> configMap)
        {
            Show("FAQs", configMap);
        }

        public void showConversation(Dictionary<string, object> configMap)
        {
            Show("conversation", configMap);
        }

        /// <summary>Unread replies from support: none ever come here.</summary>
        public int getNotificationCount(bool isAsync)
        {
            return 0;
        }

        void Show(string screen, Dictionary<string, object> configMap)
        {
            Debug.Log("Helpshift: showing " + screen + (configMap == null ? "" : " " + Newtonsoft.Json.JsonConvert.SerializeObject(configMap)));
            shown.Add(new KeyValuePair<string, Dictionary<string, object>>(screen, configMap));
        }
    }
}

/*
 * Wraps one HelpshiftSdk, created and installed the first time instance is read, on its own object
 * that survives scene loads. The FAQ and conversation screens open with metadata built from the
 * saved guid, the app version and two caller strings.
 */
using System.Collections.Generic;
using UnityEngine;
using Helpshift;

/// <summary>
/// The game's front to the Helpshift support SDK: the FAQ and the support conversation, opened
/// with the player's guid and where they were opened from.
/// </summary>
public class FCHelpshift : MonoBehaviour
{
    private const string API_KEY = "YOUR_HELPSHIFT_API_KEY";
    private const string DOMAIN = "support.example";
    private const string APP_ID = "YOUR_HELPSHIFT_APP_ID";

    private static FCHelpshift _instance;

    public HelpshiftSdk _support;

    public static FCHelpshift instance
    {
        get
        {
            // AddComponent runs Awake right away, and Awake sets _instance before the return
            // below.
            if (_instance == null)
            {
                GameObject go = new GameObject("FCHelpshift");
                DontDestroyOnLoad(go);
                go.AddComponent<FCHelpshift>();
            }
            return _instance;
        }
    }

    private void Awake()
    {
        _instance = this;
        _support = HelpshiftSdk.getInstance();
        _support.install(API_KEY, DOMAIN, APP_ID);
    }

    public void onShowFAQsClick(string context1, string context2)
    {
        _support.showFAQs(Config(context1, context2));
    }

    public void ShowConversation(string errorText, string extraText)
    {
        _support.showConversation(Config(errorText, extraText));
    }

    private Dictionary<string, object> Config(string text1, string text2)
    {
        Dictionary<string, object> metadata = new Dictionary<string, object>();
        // The guid is left out while no save data is loaded.
        if (DataPersister.instance != null && DataPersister.instance._data != null)
        {
            metadata["guid"] = DataPersister.instance._data.guid;
        }
        metadata["version"] = AppVersion.fullVersion;
        // A null context becomes an empty string.
        metadata["context1"] = text1 ?? string.Empty;
        metadata["context2"] = text2 ?? string.Empty;

        Dictionary<string, object> config = new Dictionary<string, object>();
        config["customMetadata"] = metadata;
        return config;
    }
}

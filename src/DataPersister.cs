using System;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Keeps the player's saved data (PersistedData) and the device's log (PersistedDataLog) in
/// Application.persistentDataPath, and hands the save to the server through RemoteSaves.
/// A save file is its 12-character checksum (HelperMethods.GetValidatingMessageHash) followed by
/// the JSON, the same form the server keeps; a file whose checksum does not match is refused.
/// </summary>
public class DataPersister : MonoBehaviour
{
    private const string DATA_FILE = "pd.dat";
    private const string LOG_FILE = "pdlog.dat";
    private static readonly string[] SAVE_FILES = new string[] { DATA_FILE, LOG_FILE };

    // The server gets the save at most this often, unless a save asks for it now.
    private const float SERVER_SAVE_SECONDS = 60f;

    // Saves whose dataVersion is lower get the migrations after it (see Migrate).
    private const int DATA_VERSION = 3;

    public static DataPersister instance;

    // Admin (debug) rights: false for a player; only DisableAdmin or a test's own call changes it.
    public static bool _isAdmin;

    public static bool IsAdmin
    {
        get { return _isAdmin; }
        set { _isAdmin = value; }
    }

    public PersistedData _data;
    public PersistedDataLog _log;
    public bool _loadedData;
    public bool _allowSaves = true;
    public string _FacebookUserId;

    private bool _started;
    private float _nextServerSaveTime;
    private readonly List<Action<PersistedData>> _onDataLoaded = new List<Action<PersistedData>>();

    // The player's first name from the social network, kept in the log.
    public string _FirstName
    {
        get { return _log != null ? _log.firstName : null; }
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Loads the save and the log, or sets up new data for a new player, then runs the data-loaded
    /// callbacks. Runs once: GameLoadingManager calls it early, the engine's own call does nothing.
    /// </summary>
    public void Start()
    {
        if (_started)
        {
            return;
        }
        _started = true;

        _log = ReadFile<PersistedDataLog>(LOG_FILE) ?? new PersistedDataLog();

        PersistedData data = ReadFile<PersistedData>(DATA_FILE);
        if (data == null)
        {
            SetupNewData();
        }
        else
        {
            _data = data;
            Migrate(_data);
            PersistedDataChangeInfoSetAppVersion.Commit(_data);
        }

        FC.Debug.Log("DataPersister: loaded " + _data.GetSaveInfo());
        OnDataLoaded();
    }

    /// <summary>
    /// Data for a new player: the starting coins, level 1, music and sounds on, no guid yet (the
    /// server gives one).
    /// </summary>
    public void SetupNewData()
    {
        _data = new PersistedData();
        _data.numCoins = GameSettings.instance.startCoins;
        _data.xpLevel = 1;
        _data.startedDate = DateTime.UtcNow;
        _data.dataVersion = DATA_VERSION;
        PersistedDataChangeInfoSetAppVersion.Commit(_data);
    }

    /// <summary>
    /// The data is there: the brain gets it and every data-loaded callback runs with it.
    /// </summary>
    public void OnDataLoaded()
    {
        _loadedData = true;
        if (Brain.instance != null)
        {
            Brain.instance._pd = _data;
        }

        // A callback may add or remove callbacks; those added run once, when they are added.
        List<Action<PersistedData>> callbacks = new List<Action<PersistedData>>(_onDataLoaded);
        for (int i = 0; i < callbacks.Count; i++)
        {
            try
            {
                callbacks[i](_data);
            }
            catch (Exception e)
            {
                FC.Debug.LogError("DataPersister: a data-loaded callback failed: " + e);
            }
        }
    }

    /// <summary>
    /// cb runs every time data is loaded, and at once when data is already loaded.
    /// </summary>
    public void AddOnDataLoadedCallback(Action<PersistedData> cb)
    {
        _onDataLoaded.Add(cb);
        if (_loadedData)
        {
            cb(_data);
        }
    }

    public void RemoveOnDataLoadedCallback(Action<PersistedData> cb)
    {
        _onDataLoaded.Remove(cb);
    }

    /// <summary>
    /// Writes the data and the log to the save folder. The server gets the save as well when its
    /// time has come, or at once when the caller forces it, asks for the cloud or marks the data
    /// for uploading.
    /// </summary>
    public void SaveData(bool force = false, bool saveToCloudIfPossible = false, bool markDataForUploading = false)
    {
        if (!_loadedData || _data == null)
        {
            return;
        }

        _data.updateDate = DateTime.UtcNow;
        WriteData(force, saveToCloudIfPossible, markDataForUploading);
    }

    /// <summary>
    /// SaveData without touching the data: the files, then the server as SaveData says.
    /// </summary>
    public void WriteData(bool force, bool saveToCloudIfPossible, bool markDataForUploading)
    {
        bool toServer = NextServerVersion(force || saveToCloudIfPossible || markDataForUploading);
        if (!WriteFiles())
        {
            return;
        }

        if (toServer)
        {
            SendToServer();
        }
    }

    /// <summary>
    /// Sends the save to the server when its time has come or when force is set; with saveLocally
    /// the files are written first. Nothing goes before the player has a guid.
    /// </summary>
    public void SaveToServer(bool force, bool saveLocally)
    {
        if (!_loadedData || _data == null || !_allowSaves)
        {
            return;
        }

        bool toServer = NextServerVersion(force);
        if (saveLocally)
        {
            _data.updateDate = DateTime.UtcNow;
        }
        if (saveLocally || toServer)
        {
            WriteFiles();
        }

        if (toServer)
        {
            SendToServer();
        }
    }

    /// <summary>
    /// True when the save goes to the server now; it then carries the next version number, which
    /// the files get before it is sent, so that a save whose answer never comes (the game quits) is
    /// not taken for a newer one from the server at the next start.
    /// </summary>
    private bool NextServerVersion(bool force)
    {
        if (_data.guid.IsEmpty() || RemoteSaves.instance == null || !RemoteSaves.instance.TakesSaves || (!force && SecondsUntilNextServerSave() > 0))
        {
            return false;
        }

        _data.versionNumber++;
        return true;
    }

    private void SendToServer()
    {
        _nextServerSaveTime = Time.realtimeSinceStartup + SERVER_SAVE_SECONDS;
        RemoteSaves.instance.SaveToServer(GetSaveText(_data));
    }

    public float SecondsUntilNextServerSave()
    {
        return Mathf.Max(0f, _nextServerSaveTime - Time.realtimeSinceStartup);
    }

    /// <summary>
    /// Puts a save from the server in place of the player's data (json in the save file's form,
    /// checked by its checksum), then runs the data-loaded callbacks and done. A save that fails
    /// its check is refused and the data stays as it is.
    /// </summary>
    public void ReplaceDataWithDownloadedSave(string json, string guid, int expectedRandomId, Action done)
    {
        PersistedData data = ParseSave<PersistedData>(json, "server save for " + guid);
        if (data == null)
        {
            FC.Debug.LogError(string.Format("DataPersister: the server save for {0} (rid {1}) is refused; keeping the data on this device", guid, expectedRandomId));
        }
        else
        {
            data.guid = guid;
            Migrate(data);
            _data = data;
            WriteFiles();
            FC.Debug.Log("DataPersister: loaded server save " + _data.GetSaveInfo());
            OnDataLoaded();
        }

        if (done != null)
        {
            done();
        }
    }

    /// <summary>
    /// Copies the save files between the save folder and dir: into dir, or with intoGame from dir
    /// into the save folder (read at the next start). False when there is no save to copy.
    /// </summary>
    public bool CopySaves(string dir, bool intoGame)
    {
        string from = intoGame ? dir : Application.persistentDataPath;
        string to = intoGame ? Application.persistentDataPath : dir;
        if (!File.Exists(Path.Combine(from, DATA_FILE)))
        {
            FC.Debug.LogError("DataPersister.CopySaves: no save in " + from);
            return false;
        }

        try
        {
            Directory.CreateDirectory(to);
            foreach (string file in SAVE_FILES)
            {
                string source = Path.Combine(from, file);
                if (File.Exists(source))
                {
                    File.Copy(source, Path.Combine(to, file), true);
                }
            }
        }
        catch (IOException e)
        {
            FC.Debug.LogError("DataPersister.CopySaves: " + e.Message);
            return false;
        }

        return true;
    }

    public void DeleteSaveFiles()
    {
        foreach (string file in SAVE_FILES)
        {
            File.Delete(Path.Combine(Application.persistentDataPath, file));
        }
    }

    private static void Migrate(PersistedData data)
    {
        if (data.dataVersion < 1)
        {
            Migrations.UpdateLastPlayedAndUnlockedThemes(data);
        }
        if (data.dataVersion < 2)
        {
            Migrations.UpdateLastDayPlayed(data);
        }
        if (data.dataVersion < 3)
        {
            Migrations.ResetPiggyBankToMaxInt(data);
        }
        data.dataVersion = DATA_VERSION;
    }

    private static string GetSaveText(object value)
    {
        string json = JsonWriter.Serialize(value);
        return HelperMethods.GetValidatingMessageHash(json) + json;
    }

    /// <summary>
    /// The object in a save text, or null when the text is cut short, its checksum does not match
    /// the JSON, or the JSON does not parse.
    /// </summary>
    private static T ParseSave<T>(string text, string what) where T : class
    {
        int length = ValidatingMessage.CONST_CHECKSUM_LENGTH;
        if (text == null || text.Length <= length)
        {
            FC.Debug.LogError("DataPersister: " + what + " is empty or cut short");
            return null;
        }

        string json = text.Substring(length);
        if (!ValidatingMessage.ValidateMessage(json, text.Substring(0, length)))
        {
            FC.Debug.LogError("DataPersister: " + what + " does not match its checksum; it was changed outside the game");
            return null;
        }

        return HelperMethods.ParseJson<T>(json);
    }

    private static T ReadFile<T>(string file) where T : class
    {
        string path = Path.Combine(Application.persistentDataPath, file);
        if (!File.Exists(path))
        {
            return null;
        }

        return ParseSave<T>(File.ReadAllText(path), path);
    }

    /// <summary>
    /// Writes the data and the log to the save folder; false when saves are off or writing fails.
    /// </summary>
    private bool WriteFiles()
    {
        if (!_allowSaves)
        {
            FC.Debug.Log("DataPersister: saves are off, not writing");
            return false;
        }

        try
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, DATA_FILE), GetSaveText(_data));
            File.WriteAllText(Path.Combine(Application.persistentDataPath, LOG_FILE), GetSaveText(_log));
            return true;
        }
        catch (Exception e)
        {
            FC.Debug.LogError("DataPersister: writing the save failed: " + e.Message);
            return false;
        }
    }
}

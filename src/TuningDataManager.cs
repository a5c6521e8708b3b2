using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Fetches the tuning data from the server (RemoteSaves.SAVE_HOST + "tuning") when the game starts,
/// retrying until it comes, and again after ResetCheckTime. The last tuning is kept in the save
/// folder: _cachedData is read from it on wake, so the settings can use it before the download.
/// Also hands the piggy bank its level from the tuning whenever the piggy bank asks for it, and the
/// machines their reel stops from the server (fetched again when a machine has used them up).
/// </summary>
public class TuningDataManager : MonoBehaviour
{
    private const string CACHE_FILE = "tuning.json";
    private const float RETRY_SECONDS = 10f;

    public static TuningDataManager instance;
    public static TuningData _data;
    public static TuningData _cachedData;

    public bool _tuningDataDownloaded;

    private float _nextCheckTime;
    private float _nextReelStopsTime;
    private bool _requesting;
    private readonly List<Action<TuningData>> _onGotTuningData = new List<Action<TuningData>>();

    private void Awake()
    {
        instance = this;
        _cachedData = ReadCache();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// cb runs once: at once when the tuning data is here, else when it arrives.
    /// </summary>
    public void AddOnGotTuningDataCallback(Action<TuningData> cb)
    {
        if (_tuningDataDownloaded)
        {
            cb(_data);
        }
        else
        {
            _onGotTuningData.Add(cb);
        }
    }

    /// <summary>
    /// The tuning data is fetched again on the next frame.
    /// </summary>
    public static void ResetCheckTime()
    {
        if (instance != null)
        {
            instance._nextCheckTime = 0f;
            instance._requesting = false;
        }
    }

    private void Update()
    {
        // A machine that has used up the server's reel stops fetches the tuning, which brings more.
        if (SlotMachine.instance != null && SlotMachine.instance._themeLoaded && Time.time >= _nextReelStopsTime && SlotMachine.instance._model.OutOfServerSpins())
        {
            _nextReelStopsTime = Time.time + RETRY_SECONDS;
            _nextCheckTime = Time.time;
        }

        if (!_requesting && Time.time >= _nextCheckTime)
        {
            StartCoroutine(Download());
        }

        ApplyPiggyBankLevel();
    }

    private IEnumerator Download()
    {
        _requesting = true;
        _nextCheckTime = Time.time + RETRY_SECONDS;

        string guid = DataPersister.instance != null && DataPersister.instance._data != null ? DataPersister.instance._data.guid : null;
        WWW www = new WWW(RemoteSaves.SAVE_HOST + "tuning" + (guid.IsNotEmpty() ? "?guid=" + guid : string.Empty));
        yield return www;
        _requesting = false;

        TuningData data = www.error == null ? HelperMethods.ParseJson<TuningData>(www.text) : null;
        if (data == null)
        {
            FC.Debug.LogWarning(string.Format("TuningDataManager: no tuning data ({0}); trying again in {1} s", www.error ?? www.text, RETRY_SECONDS));
            yield break;
        }

        _nextCheckTime = float.MaxValue;
        WriteCache(www.text);
        GotTuningData(data);
    }

    private void GotTuningData(TuningData data)
    {
        FC.Debug.Log("TuningDataManager: got tuning data");
        _data = data;
        if (Brain.instance != null)
        {
            Brain.instance._tuningData = data;
        }
        _tuningDataDownloaded = true;

        if (data._predefinedReelIndexes != null)
        {
            PredefinedReelIndexController.GotPredefinedReelIndexes(data._predefinedReelIndexes);
        }

        // A callback may add callbacks; those run at once, as they are added.
        List<Action<TuningData>> callbacks = new List<Action<TuningData>>(_onGotTuningData);
        _onGotTuningData.Clear();
        foreach (Action<TuningData> cb in callbacks)
        {
            try
            {
                cb(data);
            }
            catch (Exception e)
            {
                FC.Debug.LogError("TuningDataManager: a tuning data callback failed: " + e);
            }
        }
    }

    private void ApplyPiggyBankLevel()
    {
        PiggyBankModel piggyBank = Brain.instance != null ? Brain.instance._piggyBankModel : null;
        if (!_tuningDataDownloaded || piggyBank == null || !piggyBank.ShouldGetTuningData()
            || _data._piggyBankInfo == null || _data._piggyBankInfo.Length == 0
            || DataPersister.instance == null || !DataPersister.instance._loadedData)
        {
            return;
        }

        int level = Mathf.Min(DataPersister.instance._data.piggyBankBreaks, _data._piggyBankInfo.Length - 1);
        piggyBank.GotTuningData(_data._piggyBankInfo[level]);
    }

    private static string CachePath
    {
        get { return Path.Combine(Application.persistentDataPath, CACHE_FILE); }
    }

    private static TuningData ReadCache()
    {
        return File.Exists(CachePath) ? HelperMethods.ParseJson<TuningData>(File.ReadAllText(CachePath)) : null;
    }

    private static void WriteCache(string json)
    {
        try
        {
            File.WriteAllText(CachePath, json);
        }
        catch (IOException e)
        {
            FC.Debug.LogWarning("TuningDataManager: could not keep the tuning data: " + e.Message);
        }
    }
}

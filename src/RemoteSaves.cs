using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// The game's client of its server. The server's address for each server type is in the setting
/// Resources/ServerSettings.txt (one "ServerType address" a line, this machine), unless the host or a
/// test sets _serverUrl. It keeps the game connected:
/// - the device registers and gets its guid; a save the server already keeps for it is loaded;
/// - DataPersister's saves go to the server, one at a time; a newer save on the server, found when the
///   game starts or when the server refuses a save, is offered through the cloud-sync dialog; a save
///   refused because the device is not registered to its guid shows the guid-conflict dialog;
/// - the connection check fetches the server time and shows or hides the no-internet dialog;
/// - free gifts are fetched every few minutes, promos after a save;
/// - receipts are verified; errors, log dumps and the user's tracking data are uploaded.
/// Answers that carry a hash (GuidResponse, ReceiptVerificationResponse) are validated with the
/// random id sent with the request.
/// </summary>
public class RemoteSaves : MonoBehaviour
{
    public enum ServerType
    {
        Local,
        Dev,
        Stage,
        Prod
    }

    public enum LogDumpType
    {
        GenericError
    }

    private const string SETTINGS = "ServerSettings";
    private const float RETRY_SECONDS = 10f;
    private const float GIFT_CHECK_SECONDS = 300f;
    // The status of the server's answer to a save from a device that is not registered to its guid.
    private const string GUID_CONFLICT = "409";

    public static RemoteSaves instance;
    public static ServerType _server = ServerType.Prod;
    public static int _localServerCounter;
    public static bool _forceUpdate;
    // The server's address for every server type, when the host or a test sets it.
    public static string _serverUrl;

    public float _nextGiftCheckTime;

    private static Dictionary<ServerType, List<string>> _addresses;

    private readonly System.Random _random = new System.Random();
    private readonly List<Action> _onRegistered = new List<Action>();
    private bool _serverTypeApplied;
    private bool _guidReported;
    private bool _registering;
    private bool _newPlayer;
    private bool _checkingConnection;
    private bool _checkingSave;
    private bool _checkingGifts;
    private bool _offeringSave;
    private bool _saving;
    private bool _saveAgain;
    private string _checkedGuid;
    private float _nextRegisterTime;
    private float _nextTimeCheck;
    private float _nextSaveCheckTime;

    /// <summary>
    /// The address of the selected server, ending in '/'.
    /// </summary>
    public static string SAVE_HOST
    {
        get
        {
            if (_serverUrl.IsNotEmpty())
            {
                return _serverUrl.EndsWith("/") ? _serverUrl : _serverUrl + "/";
            }

            if (_addresses == null)
            {
                _addresses = ReadSettings();
            }

            List<string> addresses;
            if (!_addresses.TryGetValue(_server, out addresses) || addresses.Count == 0)
            {
                FC.Debug.LogError("RemoteSaves: no address for the server " + _server + " in Resources/" + SETTINGS);
                return string.Empty;
            }

            // The admin panel steps through the local servers.
            return _server == ServerType.Local ? addresses[_localServerCounter % addresses.Count] : addresses[0];
        }
    }

    public static string USER_TRACKING_DATA_URL
    {
        get { return SAVE_HOST + "tracking"; }
    }

    private static Dictionary<ServerType, List<string>> ReadSettings()
    {
        Dictionary<ServerType, List<string>> addresses = new Dictionary<ServerType, List<string>>();
        TextAsset settings = Resources.Load<TextAsset>(SETTINGS);
        if (settings == null)
        {
            return addresses;
        }

        foreach (string line in settings.text.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = line.Split(HelperMethods.SPLIT_COMMA_OR_SPACE, StringSplitOptions.RemoveEmptyEntries);
            ServerType type;
            if (parts.Length == 2 && HelperMethods.TryParseEnum(parts[0], out type, false))
            {
                if (!addresses.ContainsKey(type))
                {
                    addresses[type] = new List<string>();
                }
                addresses[type].Add(parts[1].EndsWith("/") ? parts[1] : parts[1] + "/");
            }
        }
        return addresses;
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

    private void Update()
    {
        if (ServerTimeManager.instance != null && !ServerTimeManager.instance._hasServerTime && !_checkingConnection && Time.time >= _nextTimeCheck)
        {
            _nextTimeCheck = Time.time + RETRY_SECONDS;
            CheckConnection();
        }

        DataPersister persister = DataPersister.instance;
        if (persister == null || !persister._loadedData)
        {
            return;
        }

        if (!_serverTypeApplied)
        {
            // The admin panel's choice of server is kept in the log.
            _serverTypeApplied = true;
            if (Enum.IsDefined(typeof(ServerType), persister._log.serverTypeOverride))
            {
                _server = (ServerType)persister._log.serverTypeOverride;
            }
        }

        string guid = persister._data.guid;
        if (guid.IsEmpty())
        {
            if (!_registering && !_offeringSave && Time.time >= _nextRegisterTime)
            {
                RegisterGuid(null);
            }
            return;
        }
        _newPlayer = false;

        if (!_guidReported && UiManager.instance != null)
        {
            _guidReported = true;
            HelperMethods.LaunchedGameAndGuidHasBeenSet(guid);
        }

        if (guid != _checkedGuid && !_checkingSave && !_offeringSave && Time.time >= _nextSaveCheckTime)
        {
            StartCoroutine(CheckServerSaveCor(guid));
        }

        if (Brain._fullyLoaded && FreeGiftManager.instance != null && !_checkingGifts && Time.time >= _nextGiftCheckTime)
        {
            StartCoroutine(CheckGiftsCor(guid));
        }
    }

    /// <summary>
    /// Coroutines stopped (UiManager stops them first) and the state cleared; the next registration
    /// asks the server for a new player.
    /// </summary>
    public void ResetData()
    {
        _onRegistered.Clear();
        _registering = false;
        _checkingConnection = false;
        _checkingSave = false;
        _checkingGifts = false;
        _offeringSave = false;
        _saving = false;
        _saveAgain = false;
        _checkedGuid = null;
        _nextGiftCheckTime = 0f;
        _newPlayer = true;
    }

    // --- guid ---

    /// <summary>
    /// Registers this device with the server and sets the guid it answers. When the server keeps a
    /// save for that guid, it is loaded (a device without a guid) or offered. done runs once the
    /// server has answered; when it cannot be reached, registering is tried again later.
    /// </summary>
    public void RegisterGuid(Action done)
    {
        if (done != null)
        {
            _onRegistered.Add(done);
        }
        if (!_registering)
        {
            StartCoroutine(RegisterGuidCor());
        }
    }

    private IEnumerator RegisterGuidCor()
    {
        _registering = true;
        string device = HelperMethods.DeviceId;
        int rid = NewRid();
        WWW www = new WWW(string.Format("{0}register?device={1}&rid={2}{3}", SAVE_HOST, Uri.EscapeDataString(device), rid, _newPlayer ? "&new=1" : string.Empty), new byte[0]);
        yield return www;
        _registering = false;

        GuidResponse response = ReadResponse<GuidResponse>(www, rid);
        if (response == null || response.deviceId != device || response.guid.IsEmpty())
        {
            _nextRegisterTime = Time.time + RETRY_SECONDS;
            yield break;
        }

        FC.Debug.Log(string.Format("RemoteSaves: registered, guid({0}) hasData({1})", response.guid, response.hasData));
        _newPlayer = false;
        PersistedData data = DataPersister.instance._data;
        if (response.hasData && response.guid != data.guid)
        {
            StartCoroutine(OfferServerSaveCor(response.guid, response.pdJson, rid, data.guid.IsEmpty()));
        }
        else if (response.guid != data.guid)
        {
            data.guid = response.guid;
            _checkedGuid = response.guid;
            DataPersister.instance.SaveData(true, true);
        }

        List<Action> callbacks = new List<Action>(_onRegistered);
        _onRegistered.Clear();
        foreach (Action cb in callbacks)
        {
            cb();
        }
    }

    // --- saves ---

    /// <summary>
    /// False while a save from the server waits to be offered or the player chooses between saves:
    /// no save goes to the server then.
    /// </summary>
    public bool TakesSaves
    {
        get { return !_offeringSave && (UiManager.instance == null || !UiManager.instance._getNewestSave); }
    }

    /// <summary>
    /// Sends the save (DataPersister's save text: checksum and JSON) to the server. While a save is
    /// on its way, the next one is made afresh when it is done. The server keeps it when its version
    /// is ahead of the kept one; a save on the server that is not behind it is offered instead.
    /// </summary>
    public void SaveToServer(string saveText)
    {
        if (!TakesSaves)
        {
            FC.Debug.Log("RemoteSaves.SaveToServer: not saving while the player chooses between saves");
            return;
        }
        if (_saving)
        {
            _saveAgain = true;
            return;
        }
        StartCoroutine(SaveToServerCor(DataPersister.instance._data, saveText));
    }

    private IEnumerator SaveToServerCor(PersistedData data, string saveText)
    {
        _saving = true;
        int rid = NewRid();
        WWW www = new WWW(string.Format("{0}save?guid={1}&device={2}&rid={3}", SAVE_HOST, data.guid, Uri.EscapeDataString(HelperMethods.DeviceId), rid), Encoding.UTF8.GetBytes(saveText));
        yield return www;
        _saving = false;

        if (www.error != null && www.error.StartsWith(GUID_CONFLICT))
        {
            // The server keeps this device under another guid (or none): the player registers
            // again from the guid-conflict dialog.
            FC.Debug.LogWarning("RemoteSaves: the server refuses the save of " + data.guid + ": " + www.text);
            StartCoroutine(ShowGuidConflictCor());
            yield break;
        }

        GuidResponse response = ReadResponse<GuidResponse>(www, rid);
        if (response == null || response.guid != data.guid)
        {
            FC.Debug.LogWarning("RemoteSaves: the save did not reach the server; the next save tries again");
            yield break;
        }

        if (response.hasData)
        {
            StartCoroutine(OfferServerSaveCor(response.guid, response.pdJson, rid, false));
            yield break;
        }

        if (DataPersister.instance._data == data && _saveAgain)
        {
            _saveAgain = false;
            DataPersister.instance.SaveToServer(true, true);
        }

        PromoManager promoManager = PromoManager.instance;
        if (promoManager != null)
        {
            bool refreshPromos = promoManager.ShouldRefreshPromos();
            promoManager.OnSaveSuccess();
            if (refreshPromos)
            {
                StartCoroutine(GetPromosCor());
            }
        }
    }

    private IEnumerator ShowGuidConflictCor()
    {
        while (!Brain._fullyLoaded || UiManager.instance == null)
        {
            yield return null;
        }
        UiManager.instance.ShowDeviceGuidConflictScreen();
    }

    private IEnumerator CheckServerSaveCor(string guid)
    {
        _checkingSave = true;
        int rid = NewRid();
        WWW www = new WWW(string.Format("{0}save?guid={1}&rid={2}", SAVE_HOST, guid, rid));
        yield return www;
        _checkingSave = false;

        GuidResponse response = ReadResponse<GuidResponse>(www, rid);
        if (response == null || response.guid != guid)
        {
            _nextSaveCheckTime = Time.time + RETRY_SECONDS;
            yield break;
        }

        _checkedGuid = guid;
        int length = ValidatingMessage.CONST_CHECKSUM_LENGTH;
        PersistedData serverSave = response.hasData && response.pdJson.Length > length ? HelperMethods.ParseJson<PersistedData>(response.pdJson.Substring(length)) : null;
        if (serverSave != null && serverSave.versionNumber > DataPersister.instance._data.versionNumber)
        {
            StartCoroutine(OfferServerSaveCor(guid, response.pdJson, rid, false));
        }
    }

    /// <summary>
    /// Once the game is loaded, the server's save is loaded (autoLoad) or offered next to this one in
    /// the cloud-sync dialog.
    /// </summary>
    private IEnumerator OfferServerSaveCor(string guid, string pdJson, int rid, bool autoLoad)
    {
        // The same save can be found by the start's check and by a save the server refused: it is
        // offered once.
        if (!TakesSaves)
        {
            yield break;
        }
        _offeringSave = true;
        while (!Brain._fullyLoaded || UiManager.instance == null)
        {
            yield return null;
        }
        _offeringSave = false;

        FC.Debug.Log(string.Format("RemoteSaves: the server has a newer save for {0}; autoLoad({1})", guid, autoLoad));
        if (!autoLoad)
        {
            // the dialog that shows both saves side by side
            UiManager._facebookConnectedCloudSync = 2;
        }
        UiManager.instance.GotExistingGuidSoShowDialogAndLoadExistingSave(guid, autoLoad, pdJson, rid);
    }

    private IEnumerator GetPromosCor()
    {
        WWW www = new WWW(SAVE_HOST + "data/promos.json");
        yield return www;

        PromoResponse response = www.error == null ? HelperMethods.ParseJson<PromoResponse>(www.text) : null;
        if (response == null || PromoManager.instance == null)
        {
            yield break;
        }

        if (response.promos != null && response.promos.Length > 0)
        {
            PromoManager.instance.StartCoroutine(PromoManager.instance.GotNewPromos(response.promos));
        }
        else
        {
            PromoManager.OnNoPromosRecieved();
        }
    }

    // --- connection and server time ---

    /// <summary>
    /// Fetches the server time. Connected: the time is kept, the no-internet dialog closes and a
    /// forced update (admin panel) shows the new-version dialog. Not connected: the no-internet
    /// dialog shows. callback gets whether the server answered.
    /// </summary>
    public void CheckConnection(Action<bool> callback = null)
    {
        StartCoroutine(CheckConnectionCor(callback));
    }

    private IEnumerator CheckConnectionCor(Action<bool> callback)
    {
        _checkingConnection = true;
        WWW www = new WWW(SAVE_HOST + "time");
        yield return www;
        _checkingConnection = false;

        DateTime serverTime = DateTime.MinValue;
        bool connected = www.error == null
            && DateTime.TryParse(www.text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out serverTime);
        DownloadingAndErrorDialog noInternet = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.NoInternet);
        if (connected)
        {
            if (ServerTimeManager.instance != null)
            {
                ServerTimeManager.instance.SetServerTime(serverTime);
            }
            if (noInternet != null)
            {
                noInternet.HideImmediately();
            }
            if (_forceUpdate && UiManager.instance != null)
            {
                _forceUpdate = false;
                UiManager.instance.ShowNewVersionAvailableDialog(true);
            }
        }
        else
        {
            FC.Debug.LogWarning("RemoteSaves: the server cannot be reached: " + (www.error ?? www.text));
            if (noInternet == null && Brain._fullyLoaded)
            {
                Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.NoInternet, "no connection to " + SAVE_HOST + ": " + www.error);
            }
        }

        if (callback != null)
        {
            callback(connected);
        }
    }

    // --- gifts ---

    private IEnumerator CheckGiftsCor(string guid)
    {
        _checkingGifts = true;
        _nextGiftCheckTime = Time.time + GIFT_CHECK_SECONDS;
        WWW www = new WWW(string.Format("{0}gifts?guid={1}", SAVE_HOST, guid));
        yield return www;
        _checkingGifts = false;

        FreeGiftResponse response = www.error == null ? HelperMethods.ParseJson<FreeGiftResponse>(www.text) : null;
        if (response == null)
        {
            _nextGiftCheckTime = Time.time + RETRY_SECONDS;
            yield break;
        }

        if (FreeGiftManager.instance != null)
        {
            FreeGiftManager.instance.GotFreeGifts(response);
        }
    }

    /// <summary>
    /// Tells the server the gift is claimed, so it is not sent again.
    /// </summary>
    public void ClaimFreeGift(string giftGuid)
    {
        StartCoroutine(ClaimFreeGiftCor(DataPersister.instance._data.guid, giftGuid));
    }

    private IEnumerator ClaimFreeGiftCor(string guid, string giftGuid)
    {
        WWW www = new WWW(string.Format("{0}claim?guid={1}&gift={2}", SAVE_HOST, guid, Uri.EscapeDataString(giftGuid)), new byte[0]);
        yield return www;

        if (www.error != null)
        {
            FC.Debug.LogWarning(string.Format("RemoteSaves: claiming gift {0} on the server failed: {1} {2}", giftGuid, www.error, www.text));
        }
    }

    // --- receipts ---

    /// <summary>
    /// Sends the purchase's receipt to the server; check.Success() only when the server answers it
    /// is valid for this purchase, player and device, else check.Error(why).
    /// </summary>
    public void VerifyReceipt(IapSignatureCheck check)
    {
        StartCoroutine(VerifyReceiptCor(check));
    }

    private IEnumerator VerifyReceiptCor(IapSignatureCheck check)
    {
        string guid = DataPersister.instance._data.guid;
        string device = HelperMethods.DeviceId;
        IAPReceiptVerificationRequest request = new IAPReceiptVerificationRequest
        {
            receipt = check.token,
            txId = check.orderId,
            sku = check.sku,
            quantity = 1,
            json = check.json,
            userId = guid,
            signature = check.signature
        };
        int rid = NewRid();
        WWW www = new WWW(string.Format("{0}receipt?guid={1}&device={2}&rid={3}", SAVE_HOST, guid, Uri.EscapeDataString(device), rid), Encoding.UTF8.GetBytes(JsonWriter.Serialize(request)));
        yield return www;

        ReceiptVerificationResponse response = ReadResponse<ReceiptVerificationResponse>(www, rid);
        if (response == null)
        {
            check.Error("receipt verification failed: no valid answer from the server");
        }
        else if (!response.valid || response.receiptId != request.txId || response.guid != guid || response.deviceId != device)
        {
            check.Error("receipt not verified: " + request.txId);
        }
        else
        {
            check.Success();
        }
    }

    // --- uploads ---

    /// <summary>
    /// Uploads an error of the given category; with sendLogDump the console log goes with it.
    /// </summary>
    public void UploadUserError(string category, string message, bool sendLogDump = true)
    {
        Upload(category, message);
        if (sendLogDump && ConsoleLog.instance != null)
        {
            ConsoleLog.instance.SendLogDump();
        }
    }

    public void UploadLogDump(string log, LogDumpType type)
    {
        Upload(type.ToString(), log);
    }

    private void Upload(string category, string message)
    {
        PersistedData data = DataPersister.instance != null ? DataPersister.instance._data : null;
        string guid = data != null ? data.guid : null;
        Dictionary<string, object> error = new Dictionary<string, object>
        {
            { "category", category },
            { "message", message },
            { "guid", guid },
            { "deviceId", HelperMethods.DeviceId },
            { "version", AppVersion.fullVersion },
            { "date", ServerTimeManager.instance != null ? ServerTimeManager.instance.GetServerTimeUtcNow(false) : DateTime.UtcNow }
        };
        string url = string.Format("{0}error?guid={1}&device={2}", SAVE_HOST, guid, Uri.EscapeDataString(HelperMethods.DeviceId));
        StartCoroutine(Post(url, JsonWriter.Serialize(error)));
    }

    /// <summary>
    /// The player's details (UserTrackingData) go to the server, e.g. after a push token came.
    /// </summary>
    public void UploadUserTrackingData()
    {
        string guid = DataPersister.instance._data.guid;
        if (guid.IsEmpty())
        {
            return;
        }

        UserTrackingData._instance.UpdateData();
        StartCoroutine(Post(string.Format("{0}user?guid={1}", SAVE_HOST, guid), JsonWriter.Serialize(UserTrackingData._instance)));
    }

    private IEnumerator Post(string url, string json)
    {
        WWW www = new WWW(url, Encoding.UTF8.GetBytes(json));
        yield return www;

        if (www.error != null)
        {
            FC.Debug.LogWarning("RemoteSaves: upload failed: " + url + ": " + www.error);
        }
    }

    // --- helpers ---

    private int NewRid()
    {
        return _random.Next(1, int.MaxValue);
    }

    /// <summary>
    /// The server's answer, or null when it did not come, does not parse or fails its hash check.
    /// </summary>
    private static T ReadResponse<T>(WWW www, int rid) where T : ValidatingMessage
    {
        if (www.error != null)
        {
            FC.Debug.LogWarning("RemoteSaves: " + www.url + ": " + www.error + " " + www.text);
            return null;
        }

        T response = HelperMethods.ParseJson<T>(www.text);
        if (response == null || !response.ValidateMessage(rid))
        {
            return null;
        }
        return response;
    }
}

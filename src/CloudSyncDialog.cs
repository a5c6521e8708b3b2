/*
 * Full-screen yes/no dialog. SetData fills the two body texts and stores a callback along with the
 * new save's json, guid, rid and version. Either button records its answer in p1, hands the data
 * to the callback at most once, and hides the window. Awake registers the newest dialog as the
 * static instance and clears the shared expand-from position before the base window sets up.
 */
using System;
using TMPro;

public class CloudSyncDialog : FullScreenWindow
{
    public TextMeshProUGUI _bodyText1;
    public TextMeshProUGUI _bodyText2;
    public Action<CloudSyncData> _dialogClosedCb;
    public CloudSyncData _cloudSyncData;

    public static CloudSyncDialog instance;

    public class CloudSyncData 
    {
        /// <summary>
        /// Set to true by the yes button and to false by the no button, just before the callback
        /// runs.
        /// </summary>
        public bool p1;
        public string newSaveJson;
        public string newSaveGuid;
        public int newSaveRid;
        public int newSaveVersion;
    }

    public override void Awake()
    {
        instance = this;
        FullScreenWindow._sExpandFromPosition = null;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();

        DoneLoading();
    }

    protected override bool Advance()
    {
        return true;
    }

    public void SetData(string bodyText1, string bodyText2, Action<CloudSyncData> callback, 
        string newSaveJson, string newSaveGuid, int newSaveRID, int newSaveVersion)
    {
        _bodyText1.text = bodyText1;
        _bodyText2.text = bodyText2;
        _dialogClosedCb = callback;
        _cloudSyncData = new CloudSyncData();
        _cloudSyncData.newSaveGuid = newSaveGuid;
        _cloudSyncData.newSaveJson = newSaveJson;
        _cloudSyncData.newSaveRid = newSaveRID;
        _cloudSyncData.newSaveVersion = newSaveVersion;
    }

    public void YesButtonClicked()
    {
        if (_dialogClosedCb != null)
        {
            _cloudSyncData.p1 = true;
            _dialogClosedCb(_cloudSyncData);
            // Clearing the callback means a second click, or the other button afterwards, only
            // hides the window without calling back again.
            _dialogClosedCb = null;
        }

        Hide(true);
    }

    public void NoButtonClicked()
    {
        if (_dialogClosedCb != null)
        {
            _cloudSyncData.p1 = false;
            _dialogClosedCb(_cloudSyncData);
            _dialogClosedCb = null;
        }
        Hide(true);
    }

}

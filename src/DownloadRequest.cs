using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One file fetched from the server's bundles into the download folder (see DownloadManager), with
/// the callbacks of each source that uses it. Its asset bundle is opened by LoadAssetBundle and
/// closed when the last source that loaded it is done with it.
/// </summary>
public class DownloadRequest
{
    public string _name;            // the bundle's name on the server
    public string _theme;           // the theme of a theme or lobby-card bundle
    public string _url;
    public string _filename;        // the file, relative to the download folder
    public string _path;            // the file's full path
    public string _userData;
    public int _priority;
    public bool _isDownloading;
    public int _progress;
    public AssetBundle _assetBundle;
    public IDictionary<DownloadRequestSource, DownloadRequestCallbackGroup> _callbacks = new Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup>();

    // the sources waiting for the download to finish
    internal readonly HashSet<DownloadRequestSource> _waiting = new HashSet<DownloadRequestSource>();
    private readonly HashSet<DownloadRequestSource> _bundleUsers = new HashSet<DownloadRequestSource>();
    private bool _loadingBundle;

    /// <summary>
    /// Opens the file's asset bundle (once for all sources), then the source's _assetBundleLoadedCb
    /// runs; a file that does not open is deleted and the source's _errorCb runs.
    /// </summary>
    public void LoadAssetBundle(DownloadRequestSource source)
    {
        _bundleUsers.Add(source);
        DownloadManager.instance.StartCoroutine(LoadAssetBundleCor(source));
    }

    private IEnumerator LoadAssetBundleCor(DownloadRequestSource source)
    {
        while (_loadingBundle)
        {
            yield return null;
        }

        if (_assetBundle == null)
        {
            _loadingBundle = true;
            AssetBundleCreateRequest load = AssetBundle.LoadFromFileAsync(_path);
            yield return load;
            _loadingBundle = false;
            _assetBundle = load.assetBundle;
        }

        DownloadRequestCallbackGroup callbacks;
        _callbacks.TryGetValue(source, out callbacks);
        if (_assetBundle == null)
        {
            FC.Debug.LogError("DownloadRequest: the asset bundle does not open: " + this);
            _bundleUsers.Remove(source);
            DownloadManager.instance.DeleteFile(_filename);
            if (callbacks != null && callbacks._errorCb != null)
            {
                callbacks._errorCb(this);
            }
        }
        else if (callbacks != null && callbacks._assetBundleLoadedCb != null)
        {
            callbacks._assetBundleLoadedCb(this);
        }
    }

    /// <summary>
    /// The source no longer uses the asset bundle; the last one closes it, and with
    /// clearUnusedResources the assets nothing uses are let go too.
    /// </summary>
    public void DoneWithAssetBundle(DownloadRequestSource source, bool clearUnusedResources = false)
    {
        _bundleUsers.Remove(source);
        if (_bundleUsers.Count == 0 && _assetBundle != null)
        {
            _assetBundle.Unload(false);
            _assetBundle = null;
            if (clearUnusedResources)
            {
                DownloadManager.UnloadUnusedAssets();
            }
        }
    }

    public override string ToString()
    {
        return string.Format("{0} ({1}) userData({2}) downloading({3}) progress({4})", _name, _filename, _userData, _isDownloading, _progress);
    }
}

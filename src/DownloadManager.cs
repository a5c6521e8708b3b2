/*
 * Callers that ask for the same bundle name with the same user data share one DownloadRequest and
 * join its waiting set. A new request whose file is already on disk is reported as a success at
 * once. Otherwise it goes into the queue by priority, and StartNextDownload moves the head of the
 * queue into _currentDownload and runs DownloadCor. DownloadCor writes the file and then sends
 * status, success or error to each waiting source. Only one DownloadCor runs at a time, because
 * StartNextDownload does nothing while _currentDownload is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Fetches asset bundles from the server (RemoteSaves.SAVE_HOST + "bundles/<name>", a zip of a folder
/// of asset files) into the download folder (FCDiskUtility.instanceCache): themes and lobby cards
/// under "themes/", promos under "promos-2/1/". One file at a time, the highest priority first; a
/// file already there is not fetched again. Each source that asked gets its callbacks.
/// </summary>
public class DownloadManager : MonoBehaviour
{
    private const string THEMES_FOLDER = "themes";
    private const string PROMOS_FOLDER = "promos-2";

    /// <summary>
    /// Set in Awake. DownloadRequest runs its bundle-loading coroutines through it.
    /// </summary>
    public static DownloadManager instance;

    /// <summary>
    /// Highest priority first. Among equal priorities, the earlier ask stays first.
    /// </summary>
    public List<DownloadRequest> _queue = new List<DownloadRequest>();
    /// <summary>
    /// Keyed "name|userData". This class never removes an entry, so a later ask reuses the same
    /// request object and its callbacks.
    /// </summary>
    public Dictionary<string, DownloadRequest> _downloads = new Dictionary<string, DownloadRequest>();
    /// <summary>
    /// The request being fetched, or null. It is taken out of _queue before it runs.
    /// </summary>
    public DownloadRequest _currentDownload;

    /// <summary>
    /// The latest UnloadUnusedAssets operation, or null before the first one.
    /// </summary>
    private static AsyncOperation _unloading;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        // Only the registered instance clears the static, so destroying another manager leaves the
        // live one in place.
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// The theme's slot machine bundle (it holds "slot machine - <theme>").
    /// </summary>
    public void DownloadTheme(string themeId, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, int priority = 0)
    {
        Download(ThemeBundle(themeId), THEMES_FOLDER, themeId, source, callbacks, priority, null);
    }

    /// <summary>
    /// The theme's lobby card bundle (it holds "lobbycard-<theme>").
    /// </summary>
    public void DownloadLobbyCard(string themeId, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, int priority = 0)
    {
        // Lower-casing makes theme ids that differ only in case share one file and one request.
        Download("lobbycard-" + themeId.ToLower(), THEMES_FOLDER, themeId, source, callbacks, priority, null);
    }

    /// <summary>
    /// A promo's bundle; url is its name on the server.
    /// </summary>
    public void DownloadPromo(string url, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, int priority, string userData)
    {
        // userData is part of the request key, so one promo asked for with different user data
        // becomes separate requests.
        Download(url, PROMOS_FOLDER + "/1/" + url, null, source, callbacks, priority, userData);
    }

    public bool IsThemeDownloaded(string themeId)
    {
        // Checks only the disk, so a theme that is queued or still downloading counts as not
        // downloaded.
        return File.Exists(FCDiskUtility.instanceCache.GetFullPath(FileName(THEMES_FOLDER, ThemeBundle(themeId))));
    }

    /// <summary>
    /// True when no download that the source asked for is waiting or running.
    /// </summary>
    public bool SourceIsReady(DownloadRequestSource source)
    {
        // The running request is no longer in _queue, so it is checked separately.
        if (_currentDownload != null && _currentDownload._waiting.Contains(source))
        {
            return false;
        }
        return !_queue.Exists(request => request._waiting.Contains(source));
    }

    public void DeleteFile(string filename)
    {
        string path = FCDiskUtility.instanceCache.GetFullPath(filename);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Deletes a folder of the download folder; the empty path deletes every download.
    /// </summary>
    public void DeleteDirectory(string path)
    {
        string fullPath = FCDiskUtility.instanceCache.GetFullPath(path);
        if (Directory.Exists(fullPath))
        {
            // Recursive: the folder goes together with every file and subfolder under it.
            Directory.Delete(fullPath, true);
        }
    }

    public void DeletePromoFolder()
    {
        DeleteDirectory(PROMOS_FOLDER);
    }

    /// <summary>
    /// Waits while assets let go by a closed asset bundle are being unloaded.
    /// </summary>
    public static IEnumerator WaitForAssetBundleUnloaded()
    {
        // Ends at once when no unload has started or the last one has finished; otherwise it
        // checks again each frame.
        while (_unloading != null && !_unloading.isDone)
        {
            yield return null;
        }
    }

    internal static void UnloadUnusedAssets()
    {
        // Only the latest operation is kept, and WaitForAssetBundleUnloaded waits on that one.
        _unloading = Resources.UnloadUnusedAssets();
    }

    private static string ThemeBundle(string themeId)
    {
        return "theme-" + themeId.ToLower();
    }

    private static string FileName(string folder, string name)
    {
        // For example, folder "themes" and name "theme-foo" give "themes/theme-foo.zip".
        return folder + "/" + name + ".zip";
    }

    private void Download(string name, string folder, string theme, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, int priority, string userData)
    {
        // A theme request has null userData and so gets the key "theme-foo|", which can never
        // match a promo asked for with user data.
        string key = name + "|" + userData;
        DownloadRequest request;
        if (!_downloads.TryGetValue(key, out request))
        {
            request = new DownloadRequest();
            request._name = name;
            request._theme = theme;
            request._userData = userData;
            // Escaping keeps a name that contains spaces or slashes as a single segment of the
            // URL.
            request._url = RemoteSaves.SAVE_HOST + "bundles/" + Uri.EscapeDataString(name);
            request._filename = FileName(folder, name);
            request._path = FCDiskUtility.instanceCache.GetFullPath(request._filename);
            _downloads[key] = request;
        }
        if (callbacks != null)
        {
            // A later ask from the same source replaces its callbacks; a null group keeps the ones
            // given before.
            request._callbacks[source] = callbacks;
        }
        // Added before the check below, so a source that joins a queued or running request is
        // still told when it ends.
        request._waiting.Add(source);

        // A request already queued or running keeps its place, and the new priority is ignored.
        if (request == _currentDownload || _queue.Contains(request))
        {
            return;
        }
        if (File.Exists(request._path))
        {
            // A file already on disk needs no fetch. Success is reported a frame later, so the
            // caller gets it after this call returns, just as with a real download.
            StartCoroutine(ReportDownloadedCor(request));
            return;
        }

        request._priority = priority;
        // For example, with queued priorities [5, 3, 3], a new 4 finds index 1 and goes before the
        // 3s; a new 3 finds none (-1) and goes at the end.
        int index = _queue.FindIndex(queued => queued._priority < priority);
        _queue.Insert(index < 0 ? _queue.Count : index, request);
        StartNextDownload();
    }

    private IEnumerator ReportDownloadedCor(DownloadRequest request)
    {
        yield return null;
        ReportSuccess(request);
    }

    private void StartNextDownload()
    {
        // Only one download runs at a time. The next starts once DownloadCor clears
        // _currentDownload.
        if (_currentDownload != null || _queue.Count == 0)
        {
            return;
        }

        _currentDownload = _queue[0];
        _queue.RemoveAt(0);
        StartCoroutine(DownloadCor(_currentDownload));
    }

    private IEnumerator DownloadCor(DownloadRequest request)
    {
        FC.Debug.Log("DownloadManager: downloading " + request._url);
        request._isDownloading = true;
        // Reset so that a request fetched again after an error starts its progress over.
        request._progress = 0;
        ReportStatus(request);

        WWW www = new WWW(request._url);
        while (!www.isDone)
        {
            // Capped at 99 so that 100 is only reported once the file is written. For example,
            // 0.996 gives 99, and only a change of percent is reported.
            int progress = Mathf.Min(99, (int)(www.progress * 100f));
            if (progress != request._progress)
            {
                request._progress = progress;
                ReportStatus(request);
            }
            yield return null;
        }

        string error = www.error;
        if (error == null)
        {
            try
            {
                // Creates any missing nested folders so that the write can succeed.
                Directory.CreateDirectory(Path.GetDirectoryName(request._path));
                File.WriteAllBytes(request._path, www.bytes);
            }
            catch (IOException e)
            {
                // A failed write becomes an error, just like a network failure.
                error = e.Message;
            }
        }
        request._isDownloading = false;
        // Cleared before the callbacks run, so a callback that asks for another file finds no
        // running download and can start it at once.
        _currentDownload = null;
        StartNextDownload();

        if (error != null)
        {
            FC.Debug.LogWarning("DownloadManager: download failed: " + request + ": " + error);
            ReportError(request);
            yield break;
        }

        request._progress = 100;
        ReportStatus(request);
        ReportSuccess(request);
    }

    private void ReportStatus(DownloadRequest request)
    {
        // A copy, because a callback may ask for downloads and change the waiting set during the
        // loop.
        foreach (DownloadRequestSource source in new List<DownloadRequestSource>(request._waiting))
        {
            DownloadRequestCallbackGroup callbacks;
            if (request._callbacks.TryGetValue(source, out callbacks) && callbacks._statusCb != null)
            {
                callbacks._statusCb(request._progress);
            }
        }
    }

    private void ReportSuccess(DownloadRequest request)
    {
        List<DownloadRequestSource> sources = new List<DownloadRequestSource>(request._waiting);
        // Cleared before the callbacks run, so SourceIsReady is already true for these sources,
        // and a source that asks again in a callback starts a new round.
        request._waiting.Clear();
        foreach (DownloadRequestSource source in sources)
        {
            DownloadRequestCallbackGroup callbacks;
            // A source counts as done when it has no callbacks, no success callback, or a success
            // callback that returns true.
            if (!request._callbacks.TryGetValue(source, out callbacks) || callbacks._successCb == null || callbacks._successCb(request))
            {
                continue;
            }

            // the source refused the file
            DeleteFile(request._filename);
            if (callbacks._errorCb != null)
            {
                callbacks._errorCb(request);
            }
        }
    }

    private void ReportError(DownloadRequest request)
    {
        List<DownloadRequestSource> sources = new List<DownloadRequestSource>(request._waiting);
        // Same order as ReportSuccess: the waiting set empties first, and only sources with an
        // error callback are told.
        request._waiting.Clear();
        foreach (DownloadRequestSource source in sources)
        {
            DownloadRequestCallbackGroup callbacks;
            if (request._callbacks.TryGetValue(source, out callbacks) && callbacks._errorCb != null)
            {
                callbacks._errorCb(request);
            }
        }
    }
}

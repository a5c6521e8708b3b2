using System;

/// <summary>
/// What one user of a download (a DownloadRequestSource) wants told: the file is here (_successCb;
/// false refuses the file, which is then deleted and reported as an error), the download failed,
/// its progress in percent, and its asset bundle is loaded (after DownloadRequest.LoadAssetBundle).
/// </summary>
public class DownloadRequestCallbackGroup
{
    public Func<DownloadRequest, bool> _successCb;
    public Action<DownloadRequest> _errorCb;
    public Action<int> _statusCb;
    public Action<DownloadRequest> _assetBundleLoadedCb;
}

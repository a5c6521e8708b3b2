using System.IO;
using UnityEngine;

/// <summary>
/// Paths of files the game keeps under a folder of its own in Application.persistentDataPath.
/// instanceCache is the folder of downloaded files (promos, bundles).
/// </summary>
public class FCDiskUtility
{
    public static readonly FCDiskUtility instanceCache = new FCDiskUtility("Cache");

    private readonly string _folder;

    public FCDiskUtility(string folder)
    {
        _folder = folder;
    }

    /// <summary>
    /// The full path of a path relative to this folder. The save folder is read each time, so the
    /// path follows it when it is changed.
    /// </summary>
    public string GetFullPath(string relativePath)
    {
        return Path.Combine(Application.persistentDataPath, _folder, relativePath);
    }
}

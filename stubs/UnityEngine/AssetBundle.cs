// Stand-in for Unity's UnityEngine.AssetBundle, its requests, and Caching: a bundle is a folder, or a zip of one,
// of asset files in the Resources formats (see AssetFiles); its assets are found by path or by file name, and what
// they refer to by path is looked for in the bundle, then in Resources. Asynchronous loads are done on the next frame.
using System;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        AssetFiles _files;

        AssetBundle() { }

        static AssetBundle Open(string name, Func<Func<string, Type, Object>, AssetFiles> open)
        {
            AssetBundle bundle = new AssetBundle();
            bundle.name = name;
            try
            {
                bundle._files = open((path, type) => bundle.LoadAsset(path, type) ?? Resources.Load(path, type));
                return bundle;
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to open archive file: " + name + " (" + e.Message + ")");
                return null;
            }
        }

        /// <summary>A folder of asset files, or a zip of one.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (Directory.Exists(path)) return Open(Path.GetFileName(path), refs => AssetFiles.FromFolder(path, refs));
            return Open(Path.GetFileName(path), refs => AssetFiles.FromZip(File.ReadAllBytes(path), refs));
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest(LoadFromFile(path)); }

        /// <summary>The bytes of a zip of asset files.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary) { return Open("memory", refs => AssetFiles.FromZip(binary, refs)); }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return new AssetBundleCreateRequest(LoadFromMemory(binary)); }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

        public Object LoadAsset(string name, Type type)
        {
            if (_files == null)
            {
                Debug.LogError("The asset bundle " + this.name + " is unloaded; cannot load " + name);
                return null;
            }
            return _files.Load(name, type, true);
        }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }

        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest(LoadAsset(name, type)); }

        /// <summary>The files' paths in the bundle, in lower case.</summary>
        public string[] GetAllAssetNames() { return _files != null ? _files.Names() : new string[0]; }

        public bool Contains(string name) { return _files != null && _files.Contains(name); }

        /// <summary>Closes the bundle; with true its loaded assets are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (_files != null && unloadAllLoadedObjects)
            {
                foreach (Object asset in _files.Loaded()) DestroyImmediate(asset);
            }
            _files = null;
            DestroyImmediate(this);
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        readonly AssetBundle _assetBundle;

        internal AssetBundleCreateRequest(AssetBundle bundle)
        {
            _assetBundle = bundle;
            LoadCompleter.Add(this);
        }

        public AssetBundle assetBundle { get { return _assetBundle; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        readonly Object _asset;

        internal AssetBundleRequest(Object asset)
        {
            _asset = asset;
            LoadCompleter.Add(this);
        }

        public Object asset { get { return _asset; } }
    }

    /// <summary>The folder where downloaded asset bundles are kept, under the save folder.</summary>
    public static class Caching
    {
        internal static string folder { get { return Path.Combine(Application.persistentDataPath, "AssetBundleCache"); } }

        /// <summary>Deletes every cached bundle.</summary>
        public static bool CleanCache()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            return true;
        }
    }
}

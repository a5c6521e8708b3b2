// Stand-in for Unity's UnityEngine.Resources and ResourceRequest: loads the asset files of the Resources folder
// (see AssetFiles) by path, kept until unloaded; art that is not there loads as a blank placeholder named after
// its path, data that is not there as null. Asynchronous loads are done on the next frame.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Type[] _artTypes = { typeof(Sprite), typeof(Texture2D), typeof(Material), typeof(Font), typeof(AudioClip), typeof(Mesh), typeof(Shader) };
        static readonly Dictionary<string, Object> _art = new Dictionary<string, Object>();
        static string _folder;
        static AssetFiles _files;

        /// <summary>The folder that Load reads (the host or a test may set it): unless set, "Resources" beside the running program.</summary>
        public static string folder
        {
            get { return _folder ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
            set
            {
                _folder = value;
                Forget();
            }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (_files == null) _files = AssetFiles.FromFolder(folder, Load);
            Object found = _files.Load(path, systemTypeInstance, false);
            Type type = systemTypeInstance == typeof(Texture) ? typeof(Texture2D) : systemTypeInstance;
            if (found != null || Array.IndexOf(_artTypes, type) < 0) return found;
            string key = type.Name + ":" + path;
            if (!_art.TryGetValue(key, out found) || found == null)
            {
                string name = path.Substring(path.LastIndexOf('/') + 1);
                found = type == typeof(Shader) ? Shader.Find(name) : (Object)Activator.CreateInstance(type, true);
                found.name = name;
                _art[key] = found;
            }
            return found;
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest(Load(path, type)); }

        /// <summary>The next load of this asset reads its file again.</summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            if (_files != null) _files.Unload(assetToUnload);
            foreach (KeyValuePair<string, Object> p in new List<KeyValuePair<string, Object>>(_art))
            {
                if (ReferenceEquals(p.Value, assetToUnload)) _art.Remove(p.Key);
            }
        }

        /// <summary>Drops every loaded asset (objects still held stay usable), and reads the folder afresh next time.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            Forget();
            AsyncOperation op = new AsyncOperation();
            LoadCompleter.Add(op);
            return op;
        }

        /// <summary>Forgets what was loaded and the folder's list of files (EngineLoop.Reset calls it too).</summary>
        internal static void Forget()
        {
            _files = null;
            _art.Clear();
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        readonly Object _asset;

        internal ResourceRequest(Object asset)
        {
            _asset = asset;
            LoadCompleter.Add(this);
        }

        public Object asset { get { return _asset; } }
    }

    /// <summary>Completes the loads asked for in an earlier frame: a hidden object on the frame loop.</summary>
    internal sealed class LoadCompleter : MonoBehaviour
    {
        static readonly List<KeyValuePair<AsyncOperation, int>> _waiting = new List<KeyValuePair<AsyncOperation, int>>();
        static LoadCompleter _instance;

        internal static void Add(AsyncOperation op)
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("LoadCompleter");
                go.hideFlags = HideFlags.HideAndDontSave;
                _instance = go.AddComponent<LoadCompleter>();
            }
            _waiting.Add(new KeyValuePair<AsyncOperation, int>(op, Time.frameCount));
        }

        void Update()
        {
            foreach (KeyValuePair<AsyncOperation, int> p in _waiting.ToArray())
            {
                if (p.Value == Time.frameCount) continue;
                _waiting.Remove(p);
                p.Key.Complete();
            }
        }
    }
}

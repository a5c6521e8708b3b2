// Stand-in for the asset store behind Unity's Resources folder and asset bundles: the asset files of a folder or
// of a zip (Name.txt/.csv/.json/.bytes text assets, Name.asset.json assets, Name.prefab.json views), found by
// path without extension, case aside, each built once (ViewFiles) and kept until unloaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal sealed class AssetFiles
    {
        enum Kind { Text, Asset, View }

        sealed class Entry
        {
            internal string path;
            internal string key;
            internal string name;
            internal Kind kind;
            internal Func<byte[]> read;
            internal Object loaded;
        }

        static readonly string[] _suffixes = { ".prefab.json", ".asset.json", ".txt", ".csv", ".json", ".bytes", ".prefab", ".asset" };

        readonly List<Entry> _entries = new List<Entry>();
        readonly Func<string, Type, Object> _references;

        /// <summary>references loads what a view or asset file refers to by path.</summary>
        AssetFiles(Func<string, Type, Object> references) { _references = references; }

        internal static AssetFiles FromFolder(string folder, Func<string, Type, Object> references)
        {
            AssetFiles files = new AssetFiles(references);
            if (!Directory.Exists(folder)) return files;
            foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                files.Add(Path.GetRelativePath(folder, file), () => File.ReadAllBytes(file));
            }
            return files;
        }

        internal static AssetFiles FromZip(byte[] zip, Func<string, Type, Object> references)
        {
            AssetFiles files = new AssetFiles(references);
            using (ZipArchive archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry e in archive.Entries)
                {
                    if (e.FullName.EndsWith("/")) continue;
                    MemoryStream data = new MemoryStream();
                    using (Stream s = e.Open()) s.CopyTo(data);
                    byte[] bytes = data.ToArray();
                    files.Add(e.FullName, () => bytes);
                }
            }
            return files;
        }

        void Add(string path, Func<byte[]> read)
        {
            path = path.Replace('\\', '/');
            string lower = path.ToLowerInvariant();
            Kind kind = lower.EndsWith(".prefab.json") ? Kind.View : lower.EndsWith(".asset.json") ? Kind.Asset : Kind.Text;
            if (kind == Kind.Text && !lower.EndsWith(".txt") && !lower.EndsWith(".csv") && !lower.EndsWith(".json") && !lower.EndsWith(".bytes")) return;
            string key = Key(path);
            string name = Path.GetFileName(path);
            name = name.Substring(0, name.Length - (lower.Length - key.Length));
            _entries.Add(new Entry { path = lower, key = key, name = name, kind = kind, read = read });
        }

        /// <summary>The path without its asset extension, in lower case, '/' between folders.</summary>
        static string Key(string path)
        {
            path = path.Replace('\\', '/').Trim('/').ToLowerInvariant();
            foreach (string suffix in _suffixes)
            {
                if (path.EndsWith(suffix)) return path.Substring(0, path.Length - suffix.Length);
            }
            return path;
        }

        /// <summary>The files at that path, views first; by file name alone too when asked (asset bundles name their assets so).</summary>
        List<Entry> Find(string path, bool byName)
        {
            string key = Key(path ?? "");
            List<Entry> found = _entries.FindAll(e => e.key == key);
            if (found.Count == 0 && byName)
            {
                string last = key.Substring(key.LastIndexOf('/') + 1);
                found = _entries.FindAll(e => e.key.Substring(e.key.LastIndexOf('/') + 1) == last);
            }
            found.Sort((a, b) => b.kind.CompareTo(a.kind));
            return found;
        }

        /// <summary>The first asset at the path of that type; for a view and a component type, the root's component.</summary>
        internal Object Load(string path, Type type, bool byName)
        {
            foreach (Entry e in Find(path, byName))
            {
                Object asset = Get(e);
                if (type.IsInstanceOfType(asset)) return asset;
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
                {
                    Component c = go.GetComponent(type);
                    if (c != null) return c;
                }
            }
            return null;
        }

        internal bool Contains(string path) { return Find(path, true).Count > 0; }

        internal string[] Names() { return _entries.ConvertAll(e => e.path).ToArray(); }

        /// <summary>Forgets the loaded asset (or every one), so that the next load reads its file again.</summary>
        internal void Unload(Object asset)
        {
            foreach (Entry e in _entries)
            {
                if (ReferenceEquals(asset, null) || ReferenceEquals(e.loaded, asset)) e.loaded = null;
            }
        }

        internal List<Object> Loaded()
        {
            List<Object> loaded = new List<Object>();
            foreach (Entry e in _entries) if (e.loaded != null) loaded.Add(e.loaded);
            return loaded;
        }

        Object Get(Entry e)
        {
            if (e.loaded != null) return e.loaded;
            try
            {
                byte[] data = e.read();
                if (e.kind == Kind.Text) return e.loaded = new TextAsset(e.name, data);
                JObject node = JObject.Parse(Encoding.UTF8.GetString(data));
                if (e.kind == Kind.Asset) return e.loaded = ViewFiles.BuildAsset(e.name, node, _references, o => e.loaded = o);
                return e.loaded = ViewFiles.BuildView(e.name, node, _references, o => e.loaded = o);
            }
            catch (Exception ex)
            {
                Debug.LogError("Could not load " + e.path + ": " + ex.Message);
                return null;
            }
        }
    }
}

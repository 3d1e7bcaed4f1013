// Stand-in for the Unity engine's Resources and TextAsset: assets read from the project's Resources/ folder, and the assets
// that the host provides for paths with no file (prefabs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_bytes = bytes;
        }

        public byte[] bytes { get { return m_bytes; } }
        public string text { get { return WWW.Decode(m_bytes); } }
    }

    public static class Resources
    {
        static readonly string[] s_imageExts = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp", ".gif" };
        static readonly string[] s_audioExts = { ".wav", ".ogg", ".mp3", ".aif", ".aiff" };
        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        // A resource name is its path under Resources/ without the last extension (a file of exactly that name also matches); case is ignored, as the engine does.
        public static Object Load(string path, Type systemTypeInstance)
        {
            string full = FindPath(path), leaf = Path.GetFileName(path.Replace('\\', '/'));
            string dir = full == null ? null : Path.GetDirectoryName(full);
            if (leaf.Length == 0 || !Directory.Exists(dir))
                return Provided(path, systemTypeInstance);
            var files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var file in files)
                if (string.Equals(Path.GetFileNameWithoutExtension(file), leaf, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileName(file), leaf, StringComparison.OrdinalIgnoreCase))
                {
                    var asset = LoadFile(file);
                    if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
                        return asset;
                }
            return Provided(path, systemTypeInstance);
        }

        // An asset that the host provides for a path with no file (PlayerLoop.ResourceRequested).
        static Object Provided(string path, Type type)
        {
            Object asset = PlayerLoop.ResourceRequested == null ? null : PlayerLoop.ResourceRequested(path);
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        // Every asset in the folder at path and its subfolders.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var found = new List<Object>();
            string full = FindPath(path);
            if (Directory.Exists(full))
            {
                var files = Directory.GetFiles(full, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var file in files)
                {
                    var asset = LoadFile(file);
                    if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
                        found.Add(asset);
                }
            }
            else
            {
                var one = Load(path, systemTypeInstance);
                if (one != null)
                    found.Add(one);
            }
            return Scene.ToArray(found, systemTypeInstance);
        }

        // The folders of path under Resources/, matched without regard to case; the last segment is kept as given.
        static string FindPath(string path)
        {
            string dir = Application.ResourcesPath;
            var parts = path.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                string next = null;
                if (Directory.Exists(dir))
                    foreach (var d in Directory.GetDirectories(dir))
                        if (string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase)) { next = d; break; }
                if (next == null)
                    return i == parts.Length - 1 ? Path.Combine(dir, parts[i]) : null;
                dir = next;
            }
            return dir;
        }

        // Text and data files load as TextAsset, images as a blank Texture2D of the image's size, sounds as a blank AudioClip.
        static Object LoadFile(string file)
        {
            Object asset;
            if (s_loaded.TryGetValue(file, out asset) && asset)
                return asset;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            if (ext == ".meta")
                return null;
            if (Array.IndexOf(s_imageExts, ext) >= 0)
                asset = WWW.BlankTexture(File.ReadAllBytes(file));
            else if (Array.IndexOf(s_audioExts, ext) >= 0)
                asset = new AudioClip();
            else
                asset = new TextAsset(name, File.ReadAllBytes(file));
            asset.name = name;
            s_loaded[file] = asset;
            return asset;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var pair in new List<KeyValuePair<string, Object>>(s_loaded))
                if (ReferenceEquals(pair.Value, assetToUnload))
                    s_loaded.Remove(pair.Key);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { m_done = true };
        }

        public static Object[] FindObjectsOfTypeAll(Type type) { return Scene.ToArray(Object.AllAlive(type), type); }
    }
}

// Stand-in for Unity's Resources and TextAsset (headless): Load finds the text files the game ships under <output>/Resources; anything else is not there.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string m_Text;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text ?? ""; }

        public string text { get { return m_Text; } }
        public override string ToString() { return m_Text; }
    }

    public sealed class Resources
    {
        static readonly string[] s_TextExtensions = { ".txt", ".json", ".xml", ".csv", ".bytes", ".html", ".htm", ".yaml" };
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        // "a/b" is the file a/b.<ext> (the name without its last extension); a text file loads as a TextAsset.
        public static Object Load(string path)
        {
            Object asset;
            if (s_Loaded.TryGetValue(path, out asset)) return asset;
            string file = FindFile(path);
            if (file != null && Array.IndexOf(s_TextExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0)
                asset = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            if (asset != null) s_Loaded[path] = asset;
            return asset;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        // The asset stays usable, as in Unity, where it is read back from disk when next used.
        public static void UnloadAsset(Object assetToUnload) { }

        static string FindFile(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (string f in Directory.GetFiles(dir))
                if (Path.GetFileNameWithoutExtension(f) == name) return f;
            return null;
        }

        internal static void ResetAll() { s_Loaded.Clear(); }
    }
}

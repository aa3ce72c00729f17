// Stands in for UnityEngine.Resources and TextAsset: text files from the game's Resources folder,
// stand-in prefabs (per the data rule) and blank placeholders for art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_Bytes;
        string m_Text;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text => m_Text ??= DecodeText(m_Bytes);

        public override string ToString() => text;

        static string DecodeText(byte[] b)
        {
            using var reader = new StreamReader(new MemoryStream(b), Encoding.UTF8, true);
            return reader.ReadToEnd();
        }
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

        /// <summary>The folder Resources.Load reads: "Resources" next to the running assembly.</summary>
        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            Type type = systemTypeInstance ?? typeof(Object);

            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                Object text = Cached(path, typeof(TextAsset), () =>
                {
                    string file = FindFile(path);
                    return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = LastPart(path) };
                });
                if (text != null || type == typeof(TextAsset)) return text;
            }
            if (type.IsAssignableFrom(typeof(GameObject))) return Cached(path, typeof(GameObject), () => MakePrefab(path));
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (!StandIn.CanAutoAdd(type)) return null;
                var prefab = (GameObject)Cached(path, typeof(GameObject), () => MakePrefab(path));
                return prefab.GetComponent(type);
            }
            if (!typeof(Object).IsAssignableFrom(type)) return null;
            return Cached(path, type, () => StandIn.Placeholder(type, LastPart(path)));
        }

        static Object Cached(string path, Type kind, Func<Object> make)
        {
            if (s_Loaded.TryGetValue((path, kind), out Object o) && o) return o;
            o = make();
            if (o != null) s_Loaded[(path, kind)] = o;
            return o;
        }

        /// <summary>
        /// Frees nothing and is done at once, whereas Unity unloads the assets that are no longer
        /// referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Done();

        internal static void Clear() => s_Loaded.Clear();

        static string LastPart(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? path : path.Substring(slash + 1);
        }

        static GameObject MakePrefab(string path)
        {
            Engine.s_StandInCreation++;
            try
            {
                var go = new GameObject(LastPart(path)) { m_StandIn = true, m_PrefabAsset = true };
                return go;
            }
            finally
            {
                Engine.s_StandInCreation--;
            }
        }

        // The file at that path under the Resources folder, whatever its extension (.meta files aside).
        static string FindFile(string path)
        {
            string folder = Folder;
            string dir = Path.GetDirectoryName(Path.Combine(folder, path));
            string stem = LastPart(path);
            if (!Directory.Exists(dir)) return null;
            string match = null;
            string[] files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string f in files)
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                string name = Path.GetFileNameWithoutExtension(f);
                if (name == stem) return f;
                if (match == null && string.Equals(name, stem, StringComparison.OrdinalIgnoreCase)) match = f;
            }
            return match;
        }
    }
}

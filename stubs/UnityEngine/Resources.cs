// Stand-in for Unity's UnityEngine.Resources: Load reads files under the program's Resources/ folder (a
// TextAsset for .txt/.json/.bytes). A path with no file gives a blank placeholder: for a GameObject (or a
// component of one), a GameObject named after the path's last part that carries the game's MonoBehaviour of that
// name when there is one, its serialized fields of engine-object types filled with blank placeholder objects
// (children) and its serialized lists empty; for other art (sprites, materials, clips), a blank object of that
// type. Missing text is null. The host may register ready-made objects under a path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml" };

        public static string Folder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Makes Load(path) return this object (the host's stand-in for a prefab or asset of the project).</summary>
        public static void Register(string path, Object obj) { registered[path] = obj; }

        internal static void Clear() { loaded.Clear(); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            Object obj;
            // One prefab a path, whatever type it is asked as; other assets by path and type
            string key = IsPrefab(type) ? path : path + "|" + type.FullName;
            if (!registered.TryGetValue(path, out obj) && !loaded.TryGetValue(key, out obj))
            {
                obj = LoadFile(path, type) ?? Placeholder(path, type);
                loaded[key] = obj;
            }
            if (!(obj is GameObject go) || !typeof(Component).IsAssignableFrom(type)) return obj;
            // A placeholder asked for a script it lacks gets it, as if the prefab had carried it
            if (go.GetComponent(type) == null && go.isAsset && !registered.ContainsKey(path) && typeof(MonoBehaviour).IsAssignableFrom(type) && !type.IsAbstract)
                Placeholders.AddScript(go, type, true, 0);
            return go.GetComponent(type);
        }

        static Object LoadFile(string path, Type type)
        {
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            foreach (string ext in textExtensions)
            {
                string file = Path.Combine(Folder, path + ext);
                if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }

        static Object Placeholder(string path, Type type)
        {
            string name = path.Split('/').Last();
            if (type == typeof(TextAsset)) return null;
            if (IsPrefab(type))
            {
                GameObject go = new GameObject(name, true);
                Type script = GameType(name) ?? (typeof(MonoBehaviour).IsAssignableFrom(type) && !type.IsAbstract ? type : null);
                if (script != null) Placeholders.AddScript(go, script, true, 0);
                return go;
            }
            if (type.IsAbstract) return null;
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        static bool IsPrefab(Type type)
        {
            return type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
        }

        static Type GameType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name != "Assembly-CSharp") continue;
                Type t = assembly.GetType(name);
                if (t != null && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract) return t;
            }
            return null;
        }
    }
}

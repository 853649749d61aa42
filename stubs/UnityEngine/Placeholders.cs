// The engine stand-in's own part (not a Unity API): blank placeholder objects for serialized fields, as Unity's
// loader would leave them for a prefab or scene whose art is missing here: engine-object fields get blank objects
// (children of the holder), lists and arrays are empty, strings empty, [Serializable] classes new. Resources' prefab
// placeholders use it, and so may the host for the scene's objects (where a field named "...prefab..." gets an
// asset, not an object of the scene).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Placeholders
    {
        /// <summary>Fills the component's null serialized fields (of the game's own classes) with blank placeholders.</summary>
        public static void Fill(Component target, bool asAsset = false) { Fill(target, asAsset, 0); }

        static void Fill(object target, bool asAsset, int depth)
        {
            foreach (FieldInfo f in Cloner.SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null || f.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                Type t = f.FieldType;
                object value = null;
                if (t == typeof(string)) value = "";
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                else if (depth < 3 && t == typeof(GameObject)) value = Child(target, f.Name, asAsset).gameObject;
                else if (depth < 3 && (t == typeof(Transform) || t == typeof(RectTransform))) value = Child(target, f.Name, asAsset);
                else if (depth < 3 && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                {
                    Component c = Child(target, f.Name, asAsset).gameObject.AddComponent(t);
                    Fill(c, c.gameObject.isAsset, depth + 1);
                    value = c;
                }
                else if (typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject))
                {
                    var asset = (Object)Activator.CreateInstance(t, true);
                    asset.name = f.Name;
                    value = asset;
                }
                else if (Cloner.IsSerializedClass(t) && depth < 3)
                {
                    value = Activator.CreateInstance(t, true);
                    Fill(value, asAsset, depth + 1);
                }
                if (value != null) f.SetValue(target, value);
            }
        }

        static Transform Child(object owner, string name, bool asAsset)
        {
            Transform parent = (owner as Component)?.transform;
            bool prefab = !asAsset && name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            var go = new GameObject(name, asAsset || prefab);
            if (parent != null && !prefab) go.transform.SetParent(parent, false);
            return go.transform;
        }
    }
}

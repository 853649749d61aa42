// The engine stand-in's own part (not a Unity API): blank placeholder objects for serialized fields, as Unity's
// loader would leave them for a prefab or scene whose art is missing here: engine-object fields get blank objects
// (children of the holder; a button or other control with its image, as the editor makes one), lists and arrays are
// empty, strings empty, [Serializable] classes new. Resources' prefab placeholders use it, and so may the host for
// the scene's objects (where a field named "...prefab..." gets an asset, not an object of the scene).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Placeholders
    {
        /// <summary>Components a placeholder carrying the key's script also gets (the host's knowledge of the prefabs,
        /// e.g. a script that works on the Image beside it).</summary>
        public static readonly Dictionary<Type, Type[]> Companions = new Dictionary<Type, Type[]>();

        /// <summary>Adds the script to a placeholder object, with its companions, and fills its fields.</summary>
        internal static Component AddScript(GameObject go, Type script, bool asAsset, int depth)
        {
            Component c = go.AddComponent(script);
            if (Companions.TryGetValue(script, out Type[] companions))
                foreach (Type t in companions) if (go.GetComponent(t) == null) go.AddComponent(t);
            if (c is Selectable selectable && selectable.targetGraphic == null) selectable.targetGraphic = go.GetComponent<Image>() ?? go.AddComponent<Image>();
            Fill(c, asAsset, depth);
            return c;
        }

        /// <summary>Fills the component's null serialized fields (of the game's own classes) with blank placeholders.</summary>
        public static void Fill(Component target, bool asAsset = false) { Fill(target, asAsset, 0); }

        /// <summary>A new child of the parent, a blank asset when the parent is one (the host adds named children).</summary>
        public static GameObject AddChild(Transform parent, string name, params Type[] components)
        {
            var go = new GameObject(name, parent.gameObject.isAsset);
            foreach (Type t in components) go.AddComponent(t);
            go.transform.SetParent(parent, false);
            return go;
        }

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
                    GameObject child = Child(target, f.Name, asAsset).gameObject;
                    value = AddScript(child, t, child.isAsset, depth + 1);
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

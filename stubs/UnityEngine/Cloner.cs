// The engine stand-in's own part (not a Unity API): Instantiate's copy of an object, and the serialized-field
// rules it shares with Resources' placeholders. As Unity's serializer does, it copies the fields that are public
// or [SerializeField] (not static, readonly or [NonSerialized]) of serializable types: primitives, strings, enums,
// structs, engine objects (a reference inside the copied hierarchy points at the copy), arrays and lists of
// those, and [Serializable] classes (copied deeply). Other fields keep the value the new object starts with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class Cloner
    {
        static readonly object Skip = new object();
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is GameObject g ? g : (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);
            var map = new Dictionary<Object, Object>();
            GameObject copy;
            using (Engine.Suspend())
            {
                copy = CloneHierarchy(source, map);
                foreach (KeyValuePair<Object, Object> pair in map.ToList())
                    if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
                copy.name = source.name + "(Clone)";
                copy.transform.SetParent(parent, false);
            }
            Engine.Activate(copy);
            return map[original];
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            if (!source.activeSelf) copy.SetActive(false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                copy.components.Add(cc);
                map[c] = cc;
                Engine.ComponentAdded(cc);
            }
            foreach (Transform child in source.transform)
                CloneHierarchy(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly)
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                object value = CopyValue(f.GetValue(source), f.FieldType, map, depth);
                if (value != Skip) f.SetValue(target, value);
            }
        }

        internal static bool IsSerializedClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t != typeof(string)
                && !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }

        static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(declared))
                return value is Object o && map.TryGetValue(o, out Object mapped) ? mapped : value;
            // Structs are copied whole, non-serialized fields included, and engine references
            // inside them are not pointed at the copy; Unity's serializer copies only a
            // [Serializable] struct's serialized fields, with such references remapped.
            if (declared.IsPrimitive || declared.IsEnum || declared == typeof(string) || declared.IsValueType) return value;
            if (depth > 10 || declared.IsInterface) return Skip;
            if (declared.IsArray && declared.GetArrayRank() == 1)
            {
                // A null array here, and a null list or [Serializable] object below, leaves the
                // copy's field at its initial value; Unity's serializer gives an empty array or
                // list, or a new instance, instead.
                if (value == null) return Skip;
                var source = (Array)value;
                Array copy = Array.CreateInstance(declared.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object item = CopyValue(source.GetValue(i), declared.GetElementType(), map, depth + 1);
                    if (item == Skip) return Skip;
                    copy.SetValue(item, i);
                }
                return copy;
            }
            if (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (value == null) return Skip;
                Type itemType = declared.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(declared);
                foreach (object item in (IList)value)
                {
                    object itemCopy = CopyValue(item, itemType, map, depth + 1);
                    if (itemCopy == Skip) return Skip;
                    copy.Add(itemCopy);
                }
                return copy;
            }
            if (IsSerializedClass(declared))
            {
                if (value == null) return Skip;
                // The copy takes the value's runtime type; Unity's serializer, without
                // SerializeReference, stores a derived object as the field's declared type and
                // drops its extra fields.
                object copy = Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return Skip;
        }
    }
}

// Stand-in for what Unity's Instantiate does (UnityEngine): the whole hierarchy is copied, and every
// field of a copied component that points into the original hierarchy points at its copy; its lists
// and dictionaries are copies of their own; a UnityEvent keeps its persistent calls only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly HashSet<string> own = new HashSet<string> { "parentTransform", "children", "awake", "running", "started" };

        internal static GameObject Clone(GameObject original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<object, object>();
            var copy = Copy(original, map);
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            copy.name = original.name + "(Clone)";
            copy.transform.parentTransform = null;
            if (parent != null)
            {
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
                // Only the position is carried over; Unity, with worldPositionStays true, also
                // keeps the world rotation and scale.
                if (worldPositionStays) copy.transform.position = original.transform.position;
            }
            if (copy.activeInHierarchy) copy.Activated();
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<object, object> map)
        {
            var go = (GameObject)Activator.CreateInstance(typeof(GameObject), true);
            go.components.Clear();
            go.name = original.name;
            go.layer = original.layer;
            go.tag = original.tag;
            typeof(GameObject).GetField("active", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(go, original.activeSelf);
            map[original] = go;
            foreach (var c in original.components)
            {
                if (c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = go;
                go.components.Add(cc);
                map[c] = cc;
            }
            // The RectTransform's children list is the copy's own.
            go.transform.children = new List<Transform>();
            foreach (var child in original.transform.children)
            {
                var cg = Copy(child.gameObject, map);
                cg.transform.parentTransform = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            // Every instance field is copied, private and unserialized ones included; Unity's
            // Instantiate carries over only serialized fields (public or SerializeField), so a
            // private field or a Dictionary keeps its value here but is left at what its
            // constructor gives in Unity.
            for (var t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (own.Contains(f.Name) || f.Name.Contains("<gameObject>")) continue;
                    f.SetValue(to, Map(f.GetValue(from), map));
                }
        }

        static object Map(object value, Dictionary<object, object> map)
        {
            if (value == null) return value;
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : value;
            if (value is UnityEventBase e) return e.CopyPersistent(x => x != null && map.TryGetValue(x, out var y) ? (Object)y : x);
            if (value is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                var copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Map(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Map(item, map));
                return copy;
            }
            if (value is IDictionary dictionary && value.GetType().IsGenericType)
            {
                var copy = (IDictionary)Activator.CreateInstance(value.GetType());
                foreach (DictionaryEntry entry in dictionary) copy[Map(entry.Key, map)] = Map(entry.Value, map);
                return copy;
            }
            return value;
        }
    }
}

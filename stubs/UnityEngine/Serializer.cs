// Stand-in for the Unity engine: the serializer's part in AddComponent, CreateInstance and
// Instantiate (serialized fields created and copied, references into the cloned hierarchy remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    static class Serializer
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Type[] bases = { typeof(MonoBehaviour), typeof(Behaviour), typeof(Component), typeof(ScriptableObject), typeof(Object), typeof(object) };

        // Engine (stand-in) types keep all their state; scripts their public and [SerializeField] fields.
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; Array.IndexOf(bases, t) < 0; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (t.Assembly == engine || Serialized(f))) yield return f;
        }

        static bool Serialized(FieldInfo f) => f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(SerializeField), false);
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        // A [Serializable] class of the game's (or a library's) own.
        static bool Plain(Type t) => t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)
            && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null;

        /// <summary>
        /// Any struct counts here, [Serializable] or not, and arrays or Lists may nest; Unity keeps
        /// only [Serializable] custom structs and serializes no nested or multidimensional arrays
        /// or Lists.
        /// </summary>
        static bool Kept(Type t) => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)
            || t.IsArray && Kept(t.GetElementType()) || IsList(t) && Kept(t.GetGenericArguments()[0]) || Plain(t);

        static bool Creatable(Type t) => !t.IsAbstract && (typeof(UnityEventBase).IsAssignableFrom(t) || IsList(t) || Plain(t));

        // No serialized UnityEvent, List or [Serializable] field stays null.
        internal static void Fill(object o, int depth)
        {
            if (depth > 7) return;
            foreach (var f in Fields(o.GetType()))
                if (Serialized(f) && f.GetValue(o) == null && Creatable(f.FieldType))
                {
                    var v = Activator.CreateInstance(f.FieldType);
                    Fill(v, depth + 1);
                    f.SetValue(o, v);
                }
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(from.GetType()))
                if (Kept(f.FieldType)) f.SetValue(to, Clone(f.GetValue(from), f.FieldType, map, depth));
            Fill(to, depth);
        }

        static object Clone(object v, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v == null || v is ValueType || v is string) return v;
            if (v is UnityEventBase) return Activator.CreateInstance(v.GetType()); // runtime listeners are not kept
            if (v is IList list)
            {
                var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var n = t.IsArray ? Array.CreateInstance(e, list.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < list.Count; i++)
                    if (t.IsArray) n[i] = Clone(list[i], e, map, depth);
                    else n.Add(Clone(list[i], e, map, depth));
                return n;
            }
            var c = Activator.CreateInstance(v.GetType());
            if (depth < 7) CopyFields(v, c, map, depth + 1);
            return c;
        }

        static GameObject Copy(GameObject g, Dictionary<Object, Object> map)
        {
            var n = new GameObject(g.name) { tag = g.tag, layer = g.layer, active = g.active };
            if (g.transform is RectTransform) n.transform.ToRect();
            n.transform.CopyFrom(g.transform);
            map[g] = n;
            map[g.transform] = n.transform;
            foreach (var c in g.components)
                if (!(c is Transform))
                {
                    var k = (Component)Activator.CreateInstance(c.GetType());
                    n.Attach(k);
                    map[c] = k;
                }
            foreach (Transform child in g.transform) Copy(child.gameObject, map).transform.Link(n.transform);
            return n;
        }

        // Clones the object's whole hierarchy into the scene as a new root, then wakes it.
        internal static T Instantiate<T>(T original) where T : Object
        {
            // Only GameObjects and Components are handled, so a ScriptableObject passed here fails
            // on a null gameObject, whereas Unity's Instantiate clones any Object,
            // ScriptableObjects included.
            var g = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            var root = Copy(g, map);
            root.name += "(Clone)";
            root.transform.localPosition = g.transform.position;
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform))
                {
                    if (c is Behaviour b) ((Behaviour)pair.Value).isEnabled = b.isEnabled;
                    CopyFields(c, pair.Value, map, 0);
                }
            root.Wake();
            return (T)map[original];
        }
    }
}

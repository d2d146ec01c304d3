// Stand-in for the Unity engine: Object (a destroyed object equals null; Instantiate, Destroy,
// FindObjectOfType(s)), ScriptableObject and Resources.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        // Every live GameObject, Component and ScriptableObject, in creation order.
        internal static List<Object> all = new List<Object>();
        internal static List<Object> doomed = new List<Object>();
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => Serializer.Instantiate(original);
        public static void Destroy(Object obj) => doomed.Add(obj);

        public static void DestroyImmediate(Object obj)
        {
            Kill(obj);
            Purge();
        }

        internal static void Kill(Object o)
        {
            if (o == null) return;
            if (o is GameObject g)
            {
                foreach (Transform c in g.transform) Kill(c.gameObject);
                foreach (var c in g.components.ToArray()) Kill(c);
                g.transform.Link(null);
            }
            else if (o is Component c)
            {
                // Only OnDisable is sent here; Unity also sends OnDestroy to a destroyed
                // behaviour, but this stub never does.
                if (c is MonoBehaviour b && b.on)
                {
                    b.on = false;
                    b.Send("OnDisable");
                }
                if (!(c is Transform)) c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        internal static void Purge() => all.RemoveAll(o => o.destroyed);

        // Components on active objects of the loaded scene, in creation order.
        static IEnumerable<T> Found<T>() where T : Object =>
            all.OfType<T>().Where(o => o is Component c && c.gameObject.activeInHierarchy && c.gameObject.inScene);

        public static T FindObjectOfType<T>() where T : Object => Found<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Found<T>().ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var o = (T)Activator.CreateInstance(typeof(T));
            Serializer.Fill(o, 0);
            all.Add(o);
            return o;
        }
    }

    public static class Resources
    {
        // Also prefabs, inactive objects and ScriptableObjects.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.all.OfType<T>().ToArray();
    }
}

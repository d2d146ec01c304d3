// Stand-in for the Unity engine: Transform (hierarchy, positions; rotation and scale do not move
// children) and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform up;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent { get => up; set => SetParent(value); }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            var world = position;
            Link(p);
            // Only the world position is kept here. Unity, with worldPositionStays, also keeps
            // world rotation and scale by changing the local ones.
            if (worldPositionStays) position = world;
            gameObject.Wake();
        }

        internal void Link(Transform p)
        {
            up?.children.Remove(this);
            up = p;
            p?.children.Add(this);
        }

        public Vector3 position
        {
            get => up == null ? localPosition : up.position + localPosition;
            set => localPosition = up == null ? value : value - up.position;
        }

        public Transform GetChild(int index) => children[index];
        public int childCount => children.Count;
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal virtual void CopyFrom(Transform t)
        {
            localPosition = t.localPosition;
            localScale = t.localScale;
            rotation = t.rotation;
        }

        // AddComponent<RectTransform>(): a RectTransform takes this one's place, parent, children and values.
        internal RectTransform ToRect()
        {
            if (this is RectTransform done) return done;
            var r = new RectTransform { gameObject = gameObject, up = up, children = children };
            r.CopyFrom(this);
            if (up != null) up.children[up.children.IndexOf(this)] = r;
            foreach (var c in children) c.up = r;
            gameObject.components[0] = r;
            all[all.IndexOf(this)] = r;
            destroyed = true;
            return r;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            if (t is RectTransform r) sizeDelta = r.sizeDelta;
        }
    }
}

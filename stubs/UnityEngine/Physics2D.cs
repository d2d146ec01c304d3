// Stand-in for the Unity engine: 2D box and circle colliders, point queries over them, and the layer table.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        // No offset, scale or rotation: the shape sits at transform.position.
        protected Vector2 center => transform.position;
        public abstract bool OverlapPoint(Vector2 point);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public override bool OverlapPoint(Vector2 p) =>
            Mathf.Abs(p.x - center.x) <= size.x / 2 && Mathf.Abs(p.y - center.y) <= size.y / 2;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        public override bool OverlapPoint(Vector2 p) => Vector2.Distance(p, center) <= radius;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            var all = OverlapPointAll(point, layerMask);
            return all.Length > 0 ? all[0] : null;
        }

        // Enabled colliders of active objects in loaded scenes, in creation order.
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<Collider2D>();
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
                if (c.enabled && (layerMask & 1 << c.gameObject.layer) != 0 && c.OverlapPoint(point))
                    hits.Add(c);
            return hits.ToArray();
        }
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "cells" };
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }
}

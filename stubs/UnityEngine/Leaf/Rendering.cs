// Stand-in for the Unity engine: Mesh, Material, MaterialPropertyBlock, renderers, Graphics and Animator (nothing is drawn or animated).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0;
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0;
    }

    public class Renderer : Component
    {
        public int sortingOrder;
        public string sortingLayerName = "Default";
        Material mat;
        Dictionary<string, float> block;

        // The renderer's own material, made on first use.
        public Material material
        {
            get => mat ??= new Material();
            set => mat = value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) =>
            properties.floats = block == null ? new Dictionary<string, float>() : new Dictionary<string, float>(block);

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = new Dictionary<string, float>(properties.floats);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
    }

    public class MeshRenderer : Renderer
    {
    }

    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
    }

    // Holds no clips: Play starts nothing.
    public class Animator : Behaviour
    {
        public float speed = 1f;
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
        public int GetLayerIndex(string layerName) => layerName == "Base Layer" ? 0 : -1;
    }
}

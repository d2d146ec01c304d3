// Stand-in for the Unity engine: Mesh, Material, MaterialPropertyBlock, renderers, Graphics, AnimationClip and
// Animator (nothing is drawn or animated).
using System.Collections.Generic;
using System.Linq;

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

    // A clip as the scene's data: its name, its length and the function its animation event calls at its end.
    public class AnimationClip : Object
    {
        public float length;
        public string function;
    }

    // Plays clips as data (nothing is animated): Play starts one by name, becoming active starts the first (the
    // default state), and when a clip's time is up its event sends the function to the object's scripts.
    public class Animator : MonoBehaviour
    {
        public float speed = 1f;
        public List<AnimationClip> clips = new List<AnimationClip>();
        AnimationClip playing;
        float end;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Begin(clips.Find(c => c.name == stateName));
        public int GetLayerIndex(string layerName) => layerName == "Base Layer" ? 0 : -1;

        void OnEnable() => Begin(clips.Count > 0 ? clips[0] : null);

        void Begin(AnimationClip clip)
        {
            if (clip == null) return;
            playing = clip;
            end = Time.time + clip.length;
        }

        void Update()
        {
            if (playing == null || Time.time < end - 1e-4f) return;
            var clip = playing;
            playing = null;
            foreach (var b in gameObject.components.OfType<MonoBehaviour>().ToArray()) b.Send(clip.function);
        }
    }
}

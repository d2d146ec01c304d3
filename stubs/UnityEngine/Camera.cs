// Stand-in for the Unity engine: the orthographic Camera, Screen and SleepTimeout.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public Color backgroundColor;
        public RenderTexture targetTexture;
        float fixedAspect;

        // Screen.width / Screen.height until set.
        public float aspect
        {
            get => fixedAspect > 0 ? fixedAspect : (float)Screen.width / Screen.height;
            set => fixedAspect = value;
        }

        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.tag == "MainCamera") return c;
                return null;
            }
        }

        // Pixel (0, 0) is the bottom-left of the view; screen z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var p = transform.position;
            return new Vector3(p.x + (s.x / Screen.width - 0.5f) * 2 * orthographicSize * aspect,
                p.y + (s.y / Screen.height - 0.5f) * 2 * orthographicSize, p.z + s.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var p = transform.position;
            return new Vector3(((w.x - p.x) / (2 * orthographicSize * aspect) + 0.5f) * Screen.width,
                ((w.y - p.y) / (2 * orthographicSize) + 0.5f) * Screen.height, w.z - p.z);
        }

        // Nothing is drawn but the clear: the target texture gets the background colour.
        public void Render()
        {
            if (targetTexture != null) Array.Fill(targetTexture.pixels, backgroundColor);
        }
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }
}

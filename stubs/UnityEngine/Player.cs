// Stand-in for the Unity engine: the player loop (Player, stand-in only), Time, Input, KeyCode,
// coroutines and their yield instructions, SceneManagement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Player
    {
        public const float frameTime = 1f / 60f;
        public static bool quit;
        internal static int frameCount;
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<(MonoBehaviour owner, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        static bool down, up;
        static Vector3 pointer;
        static HashSet<KeyCode> keys = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();

        public static void Reset()
        {
            foreach (var o in Object.all) o.destroyed = true;
            Object.all.Clear();
            Object.doomed.Clear();
            coroutines.Clear();
            invokes.Clear();
            SceneManager.scenes.Clear();
            SceneManager.loading.Clear();
            SceneManager.active = null;
            SceneManager.building = false;
            down = up = Input.down = Input.held = Input.up = false;
            pointer = Input.mousePosition = Vector3.zero;
            keys.Clear();
            released.Clear();
            Input.keysDown.Clear();
            Input.keysUp.Clear();
            Time.time = 0;
            frameCount = 0;
            PlayerPrefs.prefs = null;
            quit = false;
            PlayFab.PlayFabClientAPI.Reset();
            Facebook.Unity.FB.Reset();
            Assets.SimpleAndroidNotifications.NotificationManager.Reset();
        }

        // The behaviours of the loaded scene, in creation order.
        internal static MonoBehaviour[] Behaviours() => Object.all.OfType<MonoBehaviour>().Where(b => b.gameObject.inScene).ToArray();

        public static void Frame()
        {
            frameCount++;
            Time.time += frameTime;
            Input.mousePosition = pointer;
            if (down) Input.down = Input.held = true;
            if (up) { Input.up = true; Input.held = false; }
            down = up = false;
            Input.keysUp = released;
            Input.keysDown = keys;
            keys = new HashSet<KeyCode>();

            var behaviours = Behaviours();
            foreach (var b in behaviours)
                if (b.on && !b.started)
                {
                    b.started = true;
                    b.Send("Start");
                }
            foreach (var b in behaviours)
                if (b.on && b.started) b.Send("Update");
            foreach (var c in coroutines.ToArray())
                if (c.owner.destroyed || coroutines.Contains(c) && c.Ready && !c.Step()) coroutines.Remove(c);
            foreach (var i in invokes.ToArray())
                if (i.due <= Time.time + 1e-4f && invokes.Remove(i) && !i.owner.destroyed) i.owner.Send(i.method);
            foreach (var b in behaviours)
                if (b.on && b.started) b.Send("LateUpdate");
            SceneManager.Advance();
            var dead = Object.doomed.ToArray();
            Object.doomed.Clear();
            foreach (var o in dead) Object.Kill(o);
            Object.Purge();

            Input.down = Input.up = false;
            released = Input.keysDown;
            Input.keysDown = new HashSet<KeyCode>();
        }

        public static void Wait(float seconds)
        {
            for (int n = (int)Math.Ceiling(seconds / frameTime - 1e-3); n > 0; n--) Frame();
        }

        // Input seen by the next Frame().
        public static void MouseDown(Vector3 screenPos) { pointer = screenPos; down = true; }
        public static void MouseMove(Vector3 screenPos) => pointer = screenPos;
        public static void MouseUp(Vector3 screenPos) { pointer = screenPos; up = true; }
        public static void Key(KeyCode k) => keys.Add(k);

        public static void Pause(bool paused)
        {
            foreach (var b in Behaviours())
                if (b.gameObject.activeInHierarchy) b.Send("OnApplicationPause", paused);
        }

        // A root kept out of every scene: never woken, updated or found; Instantiate clones it into the scene.
        public static GameObject Prefab(string name) => new GameObject(name) { isPrefab = true };
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at one sixtieth of a second on every frame, whereas Unity's deltaTime is the
        /// measured time since the last frame and varies.
        /// </summary>
        public static float deltaTime => Player.frameTime;
        public static float time { get; internal set; }
    }

    public static class Input
    {
        internal static bool down, held, up;
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// Only button 0 is simulated, so buttons 1 and 2 always read false here, unlike Unity,
        /// where they report the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
    }

    public enum KeyCode
    {
        None = 0, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    // WWW derives from it: the coroutine waits while keepWaiting.
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string scene;
        internal int step;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        object wait;
        float until;
        int frame;

        // Runs the routine to its next yield; false once it has ended.
        internal bool Step()
        {
            try
            {
                if (!routine.MoveNext()) return false;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
            wait = routine.Current;
            frame = Player.frameCount;
            if (wait is WaitForSeconds w) until = Time.time + w.seconds;
            return true;
        }

        /// <summary>
        /// No case waits for a yielded Coroutine to finish, and a yielded IEnumerator is not run as
        /// a nested routine, so either resumes on the next frame; Unity waits for the inner routine
        /// to end.
        /// </summary>
        internal bool Ready => frame < Player.frameCount && !(wait is WaitForSeconds && until > Time.time + 1e-4f)
            && !(wait is AsyncOperation a && !a.isDone) && !(wait is CustomYieldInstruction y && y.keepWaiting);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static List<AsyncOperation> loading = new List<AsyncOperation>();
        internal static string active;
        internal static bool building;

        public static void Register(string name, Action build) => scenes[name] = build;
        public static Scene GetActiveScene() => new Scene { name = active };

        // The old scene's objects go, the builder makes the new one, then its behaviours wake in creation order.
        public static void LoadScene(string name)
        {
            // The scene is replaced at once, within this call, whereas Unity's LoadScene completes
            // on the next frame.
            foreach (var o in Object.all.ToArray())
                if (o is GameObject g && g.inScene) Object.Kill(g);
            Object.Purge();
            active = name;
            building = true;
            // A name that was never registered throws KeyNotFoundException here, whereas Unity
            // logs an error instead of throwing.
            scenes[name]();
            building = false;
            foreach (var b in Object.all.OfType<MonoBehaviour>().ToArray()) b.Refresh();
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { scene = sceneName };
            loading.Add(op);
            return op;
        }

        // Progress 0.3, 0.6, 0.9 on three frames, then the scene is replaced.
        internal static void Advance()
        {
            foreach (var op in loading.ToArray())
                if (++op.step <= 3) op.progress = op.step * 0.3f;
                else
                {
                    loading.Remove(op);
                    LoadScene(op.scene);
                    op.progress = 1;
                    op.isDone = true;
                }
        }
    }
}

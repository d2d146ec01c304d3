// Stand-in for the Unity engine: Application (data folder from GAME_DATA_PATH, Quit),
// PlayerPrefs kept in a file there, Debug.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath => DataFolder();
        public static string dataPath => DataFolder();
        public static int targetFrameRate { get; set; }

        static string DataFolder()
        {
            var path = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? "gamedata");
            Directory.CreateDirectory(path);
            return path;
        }

        public static void Quit()
        {
            foreach (var b in Player.Behaviours())
                if (b.gameObject.activeInHierarchy) b.Send("OnApplicationQuit");
            Player.quit = true;
        }
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> prefs;
        static string File => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        static Dictionary<string, string> Prefs => prefs ??= System.IO.File.Exists(File)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File))
            : new Dictionary<string, string>();

        static void Save() => System.IO.File.WriteAllText(File, JsonSerializer.Serialize(prefs));

        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) ? v : defaultValue;
        /// <summary>
        /// Values are kept as strings, so a key set with SetString("k", "5") reads back as 5 here,
        /// where Unity's GetInt gives the default for a key stored as a string.
        /// </summary>
        public static int GetInt(string key) => Prefs.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : 0;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        public static void SetString(string key, string value)
        {
            Prefs[key] = value;
            // Every change is written to the file at once, while Unity keeps changes in memory
            // until PlayerPrefs.Save or quit.
            Save();
        }

        public static void DeleteKey(string key)
        {
            Prefs.Remove(key);
            Save();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);

        // Like the engine, an exception in a script is logged and the player goes on.
        public static void LogException(Exception e) => LogError(e.GetType().Name + ": " + e.Message + e.StackTrace?.Split('\n')[0]);
    }
}

// Test helper: a fresh engine with level1 built by the start's own scenes, its own data folder and seed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Level : IDisposable
{
    public readonly string dataPath = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    public Level(int seed = 1, Action<string> prepare = null)
    {
        Directory.CreateDirectory(dataPath);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
        prepare?.Invoke(dataPath);
        Console.SetOut(output);
        Load(seed);
    }

    // Quits (saving, as the player does) and starts level1 again on the same data folder.
    public void Restart(int seed = 1)
    {
        Application.Quit();
        Load(seed);
    }

    void Load(int seed)
    {
        Player.Reset();
        UnityEngine.Random.InitState(seed);
        ((Dictionary<string, ObjectPool>)typeof(PoolManager).GetField("pools", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        Scenes.Register();
        SceneManager.LoadScene("level1");
        Player.Wait(0.5f);
    }

    // Runs input lines as the start reads them and returns what they printed.
    public string Run(params string[] lines)
    {
        output.GetStringBuilder().Clear();
        foreach (var line in lines)
            Program.Command(line);
        return output.ToString();
    }

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    public static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();
    public static T Named<T>(string name) where T : Component => All<T>().First(c => c.name == name);
    public static string Text(string name) => Named<TMPro.TMP_Text>(name).text;
    public static PlayerData Data => PlayerData.Instance;
    public static GameManager Game => Find<GameManager>();

    public void Dispose()
    {
        Console.SetOut(console);
        Player.Reset();
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
        Directory.Delete(dataPath, true);
    }
}

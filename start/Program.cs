// The start: registers the scenes, loads "GameStart" and plays one command a line from standard input.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DoozyUI;
using Facebook.Unity;
using TMPro;

public static class Program
{
    public static void Main()
    {
        // Player state is reset and both builders are registered before the first load, because
        // LoadScene needs the builder for "GameStart".
        Player.Reset();
        Scenes.Register();
        SceneManager.LoadScene("GameStart");
        string shown = null;
        // Frames run until level1 is active. The loading label is printed only when its text
        // differs from the last printed one, so each message appears once.
        while (SceneManager.GetActiveScene().name != "level1")
        {
            Player.Frame();
            var start = UnityEngine.Object.FindObjectOfType<GameStart>();
            if (start != null && start.loadingText.text != shown)
                Console.WriteLine(shown = start.loadingText.text);
        }
        Player.Wait(0.5f);
        string line;
        // Commands are read until input ends or the player has quit. Application.Quit is called
        // afterwards only if nothing has quit already.
        while (!Player.quit && (line = Console.ReadLine()) != null)
            Command(line);
        if (!Player.quit)
            Application.Quit();
    }

    static float F(string s)
    {
        // Parsed with the invariant culture, so "1.5" reads the same under any locale.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    static Vector3 ToScreen(string x, string y)
    {
        // Coordinates are world units at z 0 mapped through the main camera, so the same numbers
        // hit a different screen point after the camera moves.
        return Camera.main.WorldToScreenPoint(new Vector3(F(x), F(y), 0));
    }

    static T[] All<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectsOfType<T>();
    }

    static T Named<T>(string name) where T : Component
    {
        // Returns the first component of type T whose object has this name, or null.
        return All<T>().FirstOrDefault(c => c.name == name);
    }

    // One input line; tests may call it too.
    public static void Command(string line)
    {
        // Blank lines do nothing. A command with too few arguments throws IndexOutOfRangeException
        // when a is indexed.
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0)
            return;
        switch (a[0])
        {
            // tap is down, one frame, up, then the closing frame after the switch.
            case "tap":
                var p = ToScreen(a[1], a[2]);
                Player.MouseDown(p);
                Player.Frame();
                Player.MouseUp(p);
                break;
            case "down": Player.MouseDown(ToScreen(a[1], a[2])); break;
            case "move": Player.MouseMove(ToScreen(a[1], a[2])); break;
            case "up": Player.MouseUp(ToScreen(a[1], a[2])); break;
            // Cases that return skip the closing Player.Frame; drag already ends with a frame of
            // its own.
            case "drag": Drag(a[1], ToScreen(a[2], a[3])); return;
            case "click": Click(a[1]); break;
            case "key": Player.Key(Enum.Parse<KeyCode>(a[1])); Player.Frame(); break;
            case "wait": Player.Wait(F(a[1])); return;
            case "pause": Player.Pause(true); return;
            case "resume": Player.Pause(false); return;
            case "signin": FB.SignIn(a[1]); return;
            case "show": Show(); return;
            case "quit": Application.Quit(); return;
            default: Console.WriteLine("unknown command: " + line); return;
        }
        Player.Frame();
    }

    static void Click(string name)
    {
        var b = Named<Button>(name);
        var u = Named<UIButton>(name);
        // An interactable Button wins, otherwise a UIButton of that name is clicked. "no button"
        // is printed only when neither exists, so a disabled Button with no UIButton does nothing.
        if (b != null && b.interactable)
            Handle(b.onClick.Invoke);
        else if (u != null)
            Handle(u.OnClick.Invoke);
        else if (b == null)
            Console.WriteLine("no button " + name);
    }

    static void Each<T>(GameObject g, Action<T> f)
    {
        // Runs f through Handle only when the object has a component of that handler type.
        if (g.GetComponent<T>() is T h)
            Handle(() => f(h));
    }

    // Like the engine's event system, an exception in a UI handler is logged and the player goes on.
    static void Handle(Action handler)
    {
        try
        {
            handler();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // A UI drag from the named object to a screen point: down, a short lift, the way to the point, up.
    static void Drag(string name, Vector3 to)
    {
        var o = Named<Transform>(name);
        if (o == null)
        {
            Console.WriteLine("no object " + name);
            return;
        }
        var g = o.gameObject;
        Vector3 from = o.position, lift = from + new Vector3(0, 60, 0);
        var e = new PointerEventData() { position = from };
        Player.MouseDown(from);
        Each<IPointerDownHandler>(g, h => h.OnPointerDown(e));
        Player.Frame();
        Each<IBeginDragHandler>(g, h => h.OnBeginDrag(e));
        // Eight move steps: steps 1 to 3 rise from the start to lift, and steps 4 to 8 go from
        // lift to the target in fifths, so step 8 lands exactly on to. The one PointerEventData is
        // reused, so every handler sees the latest position.
        for (int i = 1; i <= 8; i++)
        {
            e.position = i <= 3 ? Vector3.Lerp(from, lift, i / 3f) : Vector3.Lerp(lift, to, (i - 3) / 5f);
            Player.MouseMove(e.position);
            Each<IDragHandler>(g, h => h.OnDrag(e));
            Player.Frame();
        }
        Player.MouseUp(to);
        // End-drag is sent before pointer-up, and a last frame follows.
        Each<IEndDragHandler>(g, h => h.OnEndDrag(e));
        Each<IPointerUpHandler>(g, h => h.OnPointerUp(e));
        Player.Frame();
    }

    static string At(Transform t)
    {
        // Up to two decimals, invariant: 1.5 prints "1.5" and 3.0 prints "3".
        return FormattableString.Invariant($"{t.position.x:0.##} {t.position.y:0.##}");
    }

    // Every active text by object name, then the enemies, towers, coins and gems.
    public static void Show()
    {
        foreach (var t in All<TextMeshProUGUI>()) Console.WriteLine(t.name + ": " + t.text);
        foreach (var t in All<TextMeshPro>()) Console.WriteLine(t.name + ": " + t.text);
        foreach (var t in All<Text>()) Console.WriteLine(t.name + ": " + t.text);
        foreach (var e in All<Enemy>()) Console.WriteLine("enemy " + e.name + " " + At(e.transform) + " hp " + e.currentHp);
        foreach (var t in All<Tower>()) Console.WriteLine("tower " + t.name + " " + At(t.transform) + " level " + t.towerLevel);
        foreach (var c in All<CoinController>()) Console.WriteLine("coin " + At(c.transform));
        foreach (var c in All<GemController>()) Console.WriteLine("gem " + At(c.transform));
    }
}

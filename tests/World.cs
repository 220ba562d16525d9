/*
 * Sets up the game world for each test and loads the plug-in into it, then tears it all down
 * afterwards. The constructor resets the engine, the static input block, the screen size and the
 * config folder. Start builds the game components and the Plugin object and runs one frame. The
 * helpers turn keys, clicks and waits into frames of 1/60 s. They aim the mouse at the middle of
 * whatever the previous frame drew with a given text, so tests must run a frame before looking
 * anything up. Because this state is static, test parallelization is switched off.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using TokenManager;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game stand-in with the plug-in loaded as BepInEx loads it, anew for each test, and the
// player's mouse and keys aimed at what the last frame drew
public abstract class World : IDisposable
{
    /// <summary>
    /// Each test gets its own temporary folder for the config and settings files. Dispose deletes
    /// it.
    /// </summary>
    protected readonly string Dir = Directory.CreateTempSubdirectory().FullName;
    protected readonly StringWriter Log = new StringWriter();
    private readonly TextWriter _console = Console.Out;
    protected InputManager Input;
    protected TokenBank Bank;
    protected Plugin Plugin;

    /// <summary>
    /// The engine and the static InputBlock fields outlive a test, so they are reset here before
    /// each one.
    /// </summary>
    protected World()
    {
        Engine.Reset();
        InputBlock.Active = false;
        InputBlock.GraceUntil = 0f;
        Screen.width = 1920;
        Screen.height = 1080;
        Paths.ConfigPath = Dir;
    }

    protected World Start(string config = null)
    {
        // The config has to be written before the Plugin component is added, so that it is read
        // when the plug-in loads.
        if (config != null) File.WriteAllText(Path.Combine(Dir, "fenbevo.tokenmanager.cfg"), config);
        // Console output is captured so tests can look for the plug-in's load message.
        Console.SetOut(Log);
        var game = new GameObject("Game");
        Input = game.AddComponent<InputManager>();
        game.AddComponent<CursorManager>();
        game.AddComponent<MenuCursor>();
        game.AddComponent<MenuManager>();
        Bank = game.AddComponent<TokenBank>();
        Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Frame();
        return this;
    }

    public void Dispose()
    {
        // Harmony patches are global, so they are removed by id here, or the next test would be
        // patched twice.
        new Harmony("fenbevo.tokenmanager").UnpatchAll("fenbevo.tokenmanager");
        Engine.Reset();
        Console.SetOut(_console);
        Directory.Delete(Dir, true);
    }

    protected static void Frame(params Event[] events) => Engine.Frame(1f / 60f, events);

    protected static void Wait(float seconds)
    {
        // This runs about seconds × 60 frames, and none for 0, so a Click without a hold sends
        // down and up in back-to-back frames.
        for (float t = 0f; t < seconds; t += 1f / 60f) Frame();
    }

    protected static void Key(KeyCode key, EventType type = EventType.KeyDown) => Frame(new Event { type = type, keyCode = key });

    protected static void Press(KeyCode key)
    {
        Key(key);
        Key(key, EventType.KeyUp);
    }

    /// <summary>
    /// All characters arrive as KeyDown events within a single frame.
    /// </summary>
    protected static void Type(string text) => Frame(text.Select(ch => new Event { type = EventType.KeyDown, character = ch }).ToArray());

    protected static bool Open => Engine.LastFrame.Any(d => d.Text == "TokenManager");

    /// <summary>
    /// This returns the nth drawn item whose text matches exactly, and throws if there are fewer
    /// than n.
    /// </summary>
    protected static Drawn Find(string text, int n = 1) => Engine.LastFrame.Where(d => d.Text == text).Skip(n - 1).First();

    protected static Vector2 Middle(Drawn d) => new Vector2(d.Rect.x + d.Rect.width / 2f, d.Rect.y + d.Rect.height / 2f);

    protected static void Mouse(EventType type, Vector2 at) => Frame(new Event { type = type, mousePosition = at });

    protected static void Click(string text, int n = 1, float hold = 0f)
    {
        var at = Middle(Find(text, n));
        Mouse(EventType.MouseDown, at);
        Wait(hold);
        Mouse(EventType.MouseUp, at);
    }
}

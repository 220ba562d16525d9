// Plays the host's part: the game (its stand-in) with the plug-in loaded as BepInEx loads it,
// driven by typed commands, one a line, so that every job can be tried by hand.
using System;
using System.Linq;
using BepInEx;
using UnityEngine;

/// <summary>
/// Builds the game's objects and the plug-in, then turns each typed line into one or more Engine
/// frames; the static fields are shared by every command and the helpers below.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Length of every frame in seconds; Wait turns milliseconds into a count of these, so 500 ms
    /// is 30 frames.
    /// </summary>
    private const float Dt = 1f / 60f;
    private const string Usage = "commands: load [colours...] | key NAME | type TEXT | click [N] TEXT | hold MS [N] TEXT"
        + " | drag X Y DX DY | wait MS | show | reward C | redeem C | move X Y | state | set KEY = VALUE | screen W H | quit";

    private static InputManager _input;
    private static TokenBank _bank;
    private static BaseUnityPlugin _plugin;
    /// <summary>
    /// The key last sent by the key command, read back by state to show KeyDown, KeyHold and KeyUp
    /// for it.
    /// </summary>
    private static KeyCode _lastKey;

    private static void Main()
    {
        // AddComponent runs Awake on each behaviour as it is added, so the game's components have
        // run theirs before the plug-in's Awake runs.
        var game = new GameObject("Game");
        _input = game.AddComponent<InputManager>();
        game.AddComponent<CursorManager>();
        game.AddComponent<MenuCursor>();
        game.AddComponent<MenuManager>();
        _bank = game.AddComponent<TokenBank>();
        // The plug-in gets its own object, so destroying the game object leaves it alive.
        _plugin = new GameObject("BepInEx_Manager").AddComponent<TokenManager.Plugin>();
        Frame();
        Console.WriteLine(Usage);

        string line;
        // Ends at the end of input or on a line that reads quit once trimmed.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // With input from a file nothing echoes the commands, so they are written back to keep
            // the transcript readable.
            if (Console.IsInputRedirected) Console.WriteLine("> " + line);
            try
            {
                // Words are split on single spaces, so two spaces in a row give an empty word.
                Run(line.Trim().Split(' '), line.Trim());
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidOperationException)
            {
                // Only parse and lookup failures land here: a bad number, an unknown key name, a
                // missing word, or a setting that was never bound. Other exceptions are not
                // caught.
                Console.WriteLine(Usage);
            }
        }
    }

    private static void Run(string[] word, string line)
    {
        // Everything after the command word and its one space: for "type hi there" this is "hi
        // there", and a bare "type" gives an empty string.
        string rest = line.Length > word[0].Length ? line.Substring(word[0].Length + 1) : "";
        switch (word[0])
        {
            case "load":
                // Each word after load is parsed as a colour number; a bare load passes an empty
                // array.
                _bank.Load(word.Skip(1).Select(int.Parse).ToArray());
                Frame();
                Console.WriteLine("the game is at its main menu; " + Counts());
                break;
            case "key":
                // Key names match case-insensitively, so "key f1" gives KeyCode.F1; an unknown
                // name throws ArgumentException.
                var key = (KeyCode)Enum.Parse(typeof(KeyCode), word[1], true);
                _lastKey = key;
                // Two frames are run by hand rather than through Frame, which would clear pressed
                // and released. The first has the key pressed and held with a KeyDown event; the
                // second has it released with a KeyUp event.
                _input.released.Clear();
                _input.pressed.Add(key);
                _input.held.Add(key);
                Engine.Frame(Dt, new Event { type = EventType.KeyDown, keyCode = key });
                _input.pressed.Clear();
                _input.held.Remove(key);
                _input.released.Add(key);
                Engine.Frame(Dt, new Event { type = EventType.KeyUp, keyCode = key });
                Console.WriteLine($"pressed and released {key}");
                break;
            case "type":
                // All characters go in one frame, one KeyDown event each with no key code, so
                // "type ab" runs two input events before the Repaint.
                Frame(rest.Select(ch => new Event { type = EventType.KeyDown, character = ch }).ToArray());
                Console.WriteLine($"typed \"{rest}\"");
                break;
            case "click":
                // The target text starts at word 1; "click 2 Save" picks the second thing drawn as
                // Save.
                Press(Target(word, 1), 0);
                break;
            case "hold":
                // Word 1 is the hold time in ms and the target text starts at word 2.
                Press(Target(word, 2), int.Parse(word[1]));
                break;
            case "drag":
                var from = new Vector2(float.Parse(word[1]), float.Parse(word[2]));
                var by = new Vector2(float.Parse(word[3]), float.Parse(word[4]));
                // Three frames: press at the start point, drag by the offset, release at the end
                // point.
                Frame(new Event { type = EventType.MouseDown, mousePosition = from });
                Frame(new Event { type = EventType.MouseDrag, mousePosition = from + by, delta = by });
                Frame(new Event { type = EventType.MouseUp, mousePosition = from + by });
                Console.WriteLine($"dragged from {from} by {by}");
                break;
            case "wait":
                Wait(int.Parse(word[1]));
                Console.WriteLine($"waited {word[1]} ms");
                break;
            case "show":
                foreach (var d in Engine.LastFrame)
                {
                    // Empty texts show as a pair of quotes; disabled and faded mark items drawn
                    // with GUI.enabled off or an alpha below 1.
                    Console.WriteLine($"  {(d.Text.Length > 0 ? d.Text : "\"\""),-45} {d.Rect}{(d.Enabled ? "" : " disabled")}{(d.Alpha < 1f ? " faded" : "")}");
                }
                break;
            case "reward":
            case "redeem":
                int color = int.Parse(word[1]);
                // Checked first so neither Reward nor Redeem runs before load has filled the
                // tokens.
                if (_bank.tokens == null)
                {
                    Console.WriteLine("the game has not loaded its tokens yet");
                    break;
                }
                string answer = "done";
                if (word[0] == "reward") _bank.Reward(color);
                else answer = _bank.Redeem(color).ToString();
                Frame();
                Console.WriteLine($"the game's {word[0]} {color}: {answer}; {Counts()}");
                break;
            case "move":
                // One vector stands for both movement and mouse, and its y doubles as scroll; it
                // stays held until the next move.
                _input.movement = _input.mouse = new Vector2(float.Parse(word[1]), float.Parse(word[2]));
                _input.scroll = _input.movement.y;
                Frame();
                Console.WriteLine($"holding movement and mouse {_input.movement}, scroll {_input.scroll}");
                break;
            case "state":
                State();
                break;
            case "set":
                var parts = rest.Split('=');
                // Only the General section is reached; a key that was never bound throws from the
                // indexer and ends in the usage.
                var entry = _plugin.Config["General", parts[0].Trim()];
                entry.SetSerializedValue(parts[1].Trim());
                // Printed after the frame, so text that did not convert shows the value the entry
                // kept.
                Frame();
                Console.WriteLine($"{entry.Key} = {entry.GetSerializedValue()}");
                break;
            case "screen":
                Screen.width = int.Parse(word[1]);
                Screen.height = int.Parse(word[2]);
                Frame();
                Console.WriteLine($"screen {Screen.width}x{Screen.height}");
                break;
            default:
                throw new FormatException();
        }
    }

    // Runs one frame; what a key did lasts that key's frames only
    private static void Frame(params Event[] events)
    {
        _input.pressed.Clear();
        _input.released.Clear();
        Engine.Frame(Dt, events);
    }

    private static void Wait(int ms)
    {
        // Rounds the time to whole frames: 100 ms is 6 frames, 10 ms rounds 0.6 up to 1, 5 ms
        // rounds 0.3 down to 0.
        for (int i = 0; i < Math.Round(ms / 1000f / Dt); i++) Frame();
    }

    // the Nth thing (a number before more text, default 1) that the last frame drew with that text
    private static Drawn Target(string[] word, int at)
    {
        if (word.Length <= at) throw new FormatException();
        int n = 1;
        // A leading number is an index only when text follows it: "click 2 OK" is the second OK,
        // while "click 2" looks for the text 2.
        if (word.Length > at + 1 && int.TryParse(word[at], out var picked))
        {
            n = picked;
            at++;
        }
        string text = string.Join(" ", word.Skip(at));
        // Texts must match exactly; an index of 0 or less skips nothing and picks the first match.
        var found = Engine.LastFrame.Where(d => d.Text == text).Skip(n - 1).FirstOrDefault();
        if (found == null) Console.WriteLine($"the last frame drew no \"{text}\" #{n}");
        return found;
    }

    private static void Press(Drawn target, int ms)
    {
        if (target == null) return;
        // The centre of the rect in screen pixels. It is set outside any OnGUI pass, where the GUI
        // offset is zero and the scale one, so it is stored as given.
        var at = new Vector2(target.Rect.x + target.Rect.width / 2f, target.Rect.y + target.Rect.height / 2f);
        Frame(new Event { type = EventType.MouseDown, mousePosition = at });
        // With 0 ms no frame runs between, so the press is a down frame followed at once by an up
        // frame.
        Wait(ms);
        Frame(new Event { type = EventType.MouseUp, mousePosition = at });
        Console.WriteLine($"{(ms > 0 ? $"held {ms} ms" : "clicked")} \"{target.Text}\" at {at}");
    }

    private static string Counts()
    {
        if (_bank.tokens == null) return "no tokens loaded";
        // Counts colours 0 to 3 only; any other value in the tokens appears in no count.
        return "tokens: " + string.Join(", ", Enumerable.Range(0, 4).Select(c => $"colour {c}: {_bank.tokens.Count(t => t == c)}"));
    }

    private static void State()
    {
        var menu = MenuManager.instance.currentMenuPage;
        Console.WriteLine($"cursor {Cursor.lockState}, {(Cursor.visible ? "visible" : "hidden")}; unlock timer {CursorManager.instance.unlockTimer:0.###}; "
            + $"menu page {(menu != null ? "open" : "none")}; menu cursor timer {MenuCursor.instance.hideTimer:0.###}");
        Console.WriteLine($"input: GetMovement {_input.GetMovement()} X {_input.GetMovementX()} Y {_input.GetMovementY()}, "
            + $"GetRawMouseDelta {_input.GetRawMouseDelta()} X {_input.GetMouseX()} Y {_input.GetMouseY()}, "
            + $"GetScrollY {_input.GetScrollY()}, KeyPullAndPush {_input.KeyPullAndPush()} / {_input.KeyPullAndPushAnalog()}");
        // Right after a key command the key still sits in released, since that command does not
        // clear it; the next command's frame clears it.
        Console.WriteLine($"key {_lastKey}: KeyDown {_input.KeyDown(_lastKey)}, KeyHold {_input.KeyHold(_lastKey)}, KeyUp {_input.KeyUp(_lastKey)}");
    }
}

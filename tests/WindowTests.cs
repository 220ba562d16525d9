/*
 * Drives the plug-in window the way a player would, through key, mouse and text events, and checks
 * what the last frame drew. It also checks what reached the config and settings files and what the
 * bank holds. Each test exercises one job of the window. Most start through Load, which loads the
 * bank and opens the window with F7 before any clicks.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TokenManager;
using UnityEngine;
using Xunit;

// One test a job, through the window as the player uses it
public class WindowTests : World
{
    /// <summary>
    /// Read again on every access, so each assertion sees what the window last saved.
    /// </summary>
    private string SettingsFile => File.ReadAllText(Path.Combine(Dir, "fenbevo.tokenmanager.settings.txt"));

    // the amount boxes, the only things drawn 52 px wide
    private static string[] Fields => Engine.LastFrame.Where(d => d.Rect.width == 52f).Select(d => d.Text).ToArray();

    /// <summary>
    /// With no colours given, the bank is loaded but empty.
    /// </summary>
    private void Load(params int[] colors)
    {
        Start();
        Bank.Load(colors);
        Press(KeyCode.F7);
    }

    [Fact]
    public void LoadingSnapsTheHoldTimeAndDropsOldEntries()
    {
        // The hold time of 830 is written back as 850, the default Window Key F7 is added, and the
        // unknown entry is removed.
        Start("[General]\nDelete Hold Time = 830\nOld Entry = 1\n");
        string cfg = File.ReadAllText(Path.Combine(Dir, "fenbevo.tokenmanager.cfg"));
        Assert.Contains("Window Key = F7", cfg);
        Assert.Contains("Delete Hold Time = 850", cfg);
        Assert.DoesNotContain("Old Entry", cfg);
        Assert.Contains("TokenManager loaded", Log.ToString());
        var entry = Plugin.Config["General", "Delete Hold Time"];
        // Later changes are snapped too: 825 lands on 800 and 2500 is capped at 2000.
        entry.SetSerializedValue("825");
        Assert.Equal(800, Plugin.DeleteHoldTime.Value);
        entry.SetSerializedValue("2500");
        Assert.Equal(2000, Plugin.DeleteHoldTime.Value);
    }

    [Fact]
    public void WindowKeyEscapeAndCloseToggleTheWindow()
    {
        Start();
        Key(KeyCode.F7);
        // A second KeyDown before KeyUp, as from key repeat, does not toggle again, so the window
        // stays open.
        Key(KeyCode.F7);
        Key(KeyCode.F7, EventType.KeyUp);
        Assert.True(Open);
        Press(KeyCode.Escape);
        Assert.False(Open);
        Press(KeyCode.F7);
        Click("Close");
        // The extra frame is needed because the frame that handled the click still drew the
        // window.
        Frame();
        Assert.False(Open);
        // After rebinding, F7 no longer opens anything and only F8 does.
        Plugin.Config["General", "Window Key"].SetSerializedValue("F8");
        Press(KeyCode.F7);
        Assert.False(Open);
        Press(KeyCode.F8);
        Assert.True(Open);
    }

    [Fact]
    public void GameInputIsBlockedWhileOpenAndKeyDownShortlyAfter()
    {
        Start();
        Input.pressed.Add(KeyCode.F1);
        Input.held.Add(KeyCode.F1);
        Input.released.Add(KeyCode.F1);
        Input.movement = Input.mouse = new Vector2(1f, 1f);
        Input.scroll = 1f;
        Press(KeyCode.F7);
        Assert.False(Input.KeyDown(KeyCode.F1) || Input.KeyHold(KeyCode.F1) || Input.KeyUp(KeyCode.F1));
        // The sum is zero only if every axis, scroll and mouse read is blocked, since each source
        // was set to 1.
        Assert.Equal(0f, Input.KeyPullAndPush() + Input.KeyPullAndPushAnalog() + Input.GetMovementX() + Input.GetMovementY()
            + Input.GetScrollY() + Input.GetMouseX() + Input.GetMouseY() + Input.GetMovement().x + Input.GetRawMouseDelta().y);
        CursorManager.instance.Unlock(5f);
        // An unlock request made while the window is open is stretched so the cursor stays free.
        Assert.True(CursorManager.instance.unlockTimer > 1000f);
        Press(KeyCode.F7);
        // Right after closing, held keys and movement pass through again, but KeyDown stays
        // blocked for a short grace time that is over within 0.25 s.
        Assert.False(Input.KeyDown(KeyCode.F1));
        Assert.True(Input.KeyHold(KeyCode.F1) && Input.GetMovementX() == 1f);
        Wait(0.25f);
        Assert.True(Input.KeyDown(KeyCode.F1));
    }

    [Fact]
    public void CursorStaysFreeWhileOpenAndIsGivenBackOnClosing()
    {
        Start();
        var cursor = CursorManager.instance;
        Press(KeyCode.F7);
        // The game relocks the cursor here, and one frame later the window frees it again.
        cursor.unlockTimer = 0f;
        Cursor.lockState = CursorLockMode.Locked;
        Frame();
        Assert.True(Cursor.lockState == CursorLockMode.None && Cursor.visible);
        // The window closes on KeyDown, which hides the cursor and clears the unlock timer at
        // once.
        Key(KeyCode.F7);
        Assert.False(Cursor.visible);
        Assert.Equal(0f, cursor.unlockTimer);
        Key(KeyCode.F7, EventType.KeyUp);

        // With a game menu page showing, closing leaves a 0.1 s unlock so the menu keeps its
        // cursor. Once the page is destroyed, closing goes back to 0.
        var page = new GameObject("Menu Page").AddComponent<MenuPage>();
        MenuManager.instance.currentMenuPage = page;
        Press(KeyCode.F7);
        Key(KeyCode.F7);
        Assert.Equal(0.1f, cursor.unlockTimer);
        Key(KeyCode.F7, EventType.KeyUp);
        Object.Destroy(page.gameObject);
        Press(KeyCode.F7);
        Key(KeyCode.F7);
        Assert.Equal(0f, cursor.unlockTimer);
    }

    [Fact]
    public void RowsShowTheCountsOnceLoaded()
    {
        Start();
        Press(KeyCode.F7);
        Assert.Contains(Engine.LastFrame, d => d.Text.StartsWith("Your tokens are not loaded yet"));
        // Until the bank loads, a notice replaces the counts and Add is disabled.
        Assert.False(Find("Add").Enabled);
        Bank.Load(0, 0, 2);
        Frame();
        // There is always one row for each of the four colours, including empty ones, and a count
        // of 1 uses the singular "token".
        Assert.Equal(new[] { "2 tokens", "0 tokens", "1 token", "0 tokens" },
            Engine.LastFrame.Select(d => d.Text).Where(t => Regex.IsMatch(t, @"^\d+ tokens?$")));
        Assert.True(Find("Add").Enabled);
    }

    [Fact]
    public void RedeemInfiniteAndDontReceiveFlipAndAreFollowed()
    {
        Load(0, 0, 1, 2, 3);
        // The first Redeem button belongs to colour 0. Flipping it relabels the button and saves
        // Use at once.
        Click("Redeem");
        Frame();
        Assert.Equal("Don't redeem", Engine.LastFrame.First(d => d.Text.Contains("edeem")).Text);
        Assert.Contains("Use = False,True,True,True", SettingsFile);
        Assert.False(Bank.Redeem(0));

        // Only one colour can be infinite, so choosing row 3 after row 2 moves the tick and saves
        // colour 2.
        Click("Infinite", 2);
        Click("Infinite", 3);
        Frame();
        // one tick, in the box of the third row (each row draws two empty boxes)
        Assert.Single(Engine.LastFrame, d => d.Text == "[texture 64x64]" && d.Rect.y == Find("", 5).Rect.y);
        Assert.Contains("InfiniteColor = 2", SettingsFile);
        Assert.True(Bank.Redeem(2));
        // The redeem went through, but colour 2 still has its one token.
        Assert.Equal(1, Tokens.NormalCount(2));

        Click("Don't receive", 4);
        Frame();
        Assert.Contains("BlockRewards = False,False,False,True", SettingsFile);
        // Two ticks are drawn, one for infinite on row 3 and one for Don't receive on row 4.
        Assert.Equal(2, Engine.LastFrame.Count(d => d.Text == "[texture 64x64]"));
        Bank.Reward(3);
        Assert.Equal(1, Tokens.NormalCount(3));
    }

    [Fact]
    public void AddTakesATypedAmount()
    {
        Load();
        // The second amount box belongs to colour 1. Clicking it focuses the box, and Backspace
        // clears its 1.
        Click("1", 2);
        Key(KeyCode.Backspace);
        // The letter is rejected and the leading zero does not show, which leaves 257.
        Type("a0257");
        Assert.Equal(new[] { "1", "257", "1", "1" }, Fields);
        Key(KeyCode.Return);
        // Return ends editing, so this Backspace does not touch the box.
        Key(KeyCode.Backspace);
        Click("Add", 2);
        Frame();
        Assert.Equal(257, Tokens.NormalCount(1));

        // An emptied box still adds 1 token and shows 1 again afterwards.
        Click("1", 1);
        Key(KeyCode.Backspace);
        Frame();
        Click("Add", 1);
        Frame();
        Assert.Equal(1, Tokens.NormalCount(0));
        Assert.Equal(new[] { "1", "257", "1", "1" }, Fields);
    }

    [Fact]
    public void HoldingTheCrossDeletesAColourAfterTheHoldTime()
    {
        Load(0, 0, 1, 2);
        // A 0.7 s hold is too short, so colour 0 keeps both tokens.
        Click("×", 1, 0.7f);
        Assert.Equal(2, Tokens.NormalCount(0));
        var at = Middle(Find("×"));
        Mouse(EventType.MouseDown, at);
        // Dragging 100 px off the cross cancels the hold, however long the button is then kept
        // down.
        Frame(new Event { type = EventType.MouseDrag, mousePosition = at + new Vector2(0f, 100f) });
        Wait(1f);
        Mouse(EventType.MouseUp, at);
        Assert.Equal(2, Tokens.NormalCount(0));
        Click("×", 1, 0.85f);
        Frame();
        Assert.Equal(0, Tokens.NormalCount(0));

        // With a hold time of 0, a plain click deletes at once. The second cross is now colour 1,
        // because colour 0's row stays even when empty.
        Plugin.DeleteHoldTime.Value = 0;
        Click("×", 2);
        Frame();
        Assert.Equal(new[] { 2 }, Bank.tokens);
    }

    [Fact]
    public void DeleteAllTokensIsHeldAndFadesWhenNoneAreLeft()
    {
        Load(0, 1, 2, 3, 7);
        Click("Delete all tokens", 1, 0.85f);
        Frame();
        // Only the four colours' tokens go, so the unknown colour 7 is kept. The button then fades
        // because nothing deletable is left.
        Assert.Equal(new[] { 7 }, Bank.tokens);
        Assert.True(Find("Delete all tokens").Alpha < 1f);
    }

    [Fact]
    public void TitleBarDragsAndA4kScreenDoublesTheScale()
    {
        Start();
        Press(KeyCode.F7);
        var title = Find("TokenManager").Rect;
        // The press lands 300 px into the title bar, clear of its text, and the 50, 30 drag moves
        // the 770 by 430 window by exactly that.
        var at = new Vector2(title.x + 300f, title.y + 20f);
        Mouse(EventType.MouseDown, at);
        Frame(new Event { type = EventType.MouseDrag, mousePosition = at + new Vector2(50f, 30f), delta = new Vector2(50f, 30f) });
        Mouse(EventType.MouseUp, at + new Vector2(50f, 30f));
        Assert.Equal(new Rect(title.x + 50f, title.y + 30f, 770f, 430f), Find("TokenManager").Rect);

        // On a 3840 by 2160 screen the scale is 2, so both position and size double. The Close
        // click still works because clicks are aimed at the drawn rectangles.
        Screen.width = 3840;
        Screen.height = 2160;
        Frame();
        Assert.Equal(new Rect((title.x + 50f) * 2f, (title.y + 30f) * 2f, 1540f, 860f), Find("TokenManager").Rect);
        Click("Close");
        Frame();
        Assert.False(Open);
    }
}

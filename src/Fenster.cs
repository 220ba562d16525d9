/*
 * Shows a draggable IMGUI window with one row of controls for each of four token colours, opened
 * and closed by the configured key, by Escape or by the Close button. Clicks and key presses
 * inside OnGUI and DrawWindow only set the queued fields, and HandleQueued applies them on the
 * next Layout event, so token and setting changes happen between GUI passes and not in the middle
 * of one. While the window is open, Update and LateUpdate keep the game's cursor unlocked and
 * visible through fields found by reflection, and SetOpen hands the cursor back on close. Update
 * also calls Tokens.Keep every 0.25 s whether or not the window is open. Styles and the textures
 * drawn in code are built once, on the first GUI event while open.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace TokenManager
{
    /// <summary>
    /// The tokens window. Built with plain OnGUI and textures made in code.
    /// </summary>
    internal class Fenster : MonoBehaviour
    {
        /// <summary>
        /// Window size in unscaled GUI units. OnGUI scales the GUI matrix by screen height, so this
        /// is the pixel size at 1080 lines and larger on taller screens.
        /// </summary>
        private const float WinW = 770f;
        private const float WinH = 430f;
        /// <summary>
        /// Binding flags for the reflection lookups in LookupGame, so the game's private members
        /// are found as well as public ones.
        /// </summary>
        private const BindingFlags AllInst = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        private const BindingFlags AllStatic = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// Passed as the hint to GetControlID by every HoldButton call, so the hold buttons draw
        /// their IDs from their own sequence.
        /// </summary>
        private static readonly int DeleteHash = "TokenManagerDelete".GetHashCode();
        /// <summary>
        /// Cached contents, so no GUIContent is allocated for these fixed labels in each event.
        /// </summary>
        private static readonly GUIContent XContent = new GUIContent("×");
        private static readonly GUIContent DeleteAllContent = new GUIContent("Delete all tokens");
        private static readonly GUIContent InfiniteContent = new GUIContent("Infinite");
        private static readonly GUIContent BlockContent = new GUIContent("Don't receive");

        private static readonly Color Orange = new Color32(0xff, 0x8c, 0x00, 0xff);
        private static readonly Color Dark = new Color32(0x18, 0x1a, 0x22, 0xff);
        private static readonly Color Light = new Color32(0xc8, 0xcd, 0xdc, 0xff);
        private static readonly Color Grey = new Color32(0x8a, 0x8e, 0xa0, 0xff);

        /// <summary>
        /// True while the window shows. Only SetOpen changes it, and SetOpen also updates
        /// InputBlock.Active and the cursor.
        /// </summary>
        private bool _open;
        /// <summary>
        /// Set by the hotkey or the Close button and consumed by HandleQueued, which flips _open on
        /// the next Layout event.
        /// </summary>
        private bool _toggleQueued;
        private bool _closeQueued;
        /// <summary>
        /// A held key sends KeyDown again and again. This flag lets only the first KeyDown queue a
        /// toggle until the matching KeyUp arrives.
        /// </summary>
        private bool _keyHeld;

        /// <summary>
        /// The queued slots hold a colour index from 0 to 3 for the next HandleQueued, or -1 when
        /// nothing is queued.
        /// </summary>
        private int _useQueued = -1;
        private int _addQueued = -1;
        private int _deleteQueued = -1;
        private bool _deleteAllQueued;
        private int _infiniteQueued = -1;
        private int _blockQueued = -1;
        /// <summary>
        /// Text of the four amount boxes, one per colour. CleanAmount leaves only digits in it, and
        /// it may be empty only while its box has focus, because DrawWindow and SetOpen refill it
        /// with "1" otherwise.
        /// </summary>
        private readonly string[] _amount = { "1", "1", "1", "1" };
        /// <summary>
        /// The amount box that had keyboard focus when DrawWindow last finished, or -1. Row reads
        /// it to let Enter end typing in that box.
        /// </summary>
        private int _focusedField = -1;
        /// <summary>
        /// Zero width until the first open, when OnGUI centres it. After that it keeps the dragged
        /// position across closing and reopening.
        /// </summary>
        private Rect _rect;

        /// <summary>
        /// Unscaled time before which Update skips Tokens.Keep.
        /// </summary>
        private float _nextKeep;

        /// <summary>
        /// Hold index of the delete-all button. It is kept apart from the per-colour indices 0 to
        /// 3, so _holdIndex tells which button is held.
        /// </summary>
        private const int DeleteAllIndex = 100;
        private const float RowH = 58f;

        // Hold-to-delete: which button is being held and when (unscaled game time)
        private int _holdIndex = -1;
        /// <summary>
        /// ID of the control that took GUIUtility.hotControl for the current hold, or 0. CancelHold
        /// clears hotControl only while this ID still owns it.
        /// </summary>
        private int _holdControl;
        private float _holdStart;

        // the game's cursor lock and menu, found by name
        private bool _lookupDone;
        /// <summary>
        /// These stay null when the game type or member can't be found. Every use checks for null
        /// or runs inside a try, so the window still works without them.
        /// </summary>
        private FieldInfo _cursorInstance;
        private FieldInfo _cursorTimer;
        private FieldInfo _menuCursorInstance;
        private FieldInfo _menuInstance;
        private FieldInfo _menuCurrentPage;
        private MethodInfo _menuCursorHide;
        private MethodInfo _menuCursorHideReset;

        // building styles touches textures, so only do it in GUI events
        private GUIStyle _windowStyle;
        private GUIStyle _headerStyle;
        private GUIStyle _hintStyle;
        private GUIStyle _smallStyle;
        private GUIStyle _rowStyle;
        private GUIStyle _filledStyle;
        private GUIStyle _outlineStyle;
        private GUIStyle _holdFillStyle;
        private GUIStyle _fieldStyle;
        private GUIStyle _checkStyle;
        private GUIStyle _checkLabelStyle;
        private GUIStyle _keyHintStyle;
        private GUIStyle _countStyle;
        /// <summary>
        /// One style per colour, coloured with Tokens.ColorOf.
        /// </summary>
        private GUIStyle[] _colorNameStyle;
        /// <summary>
        /// One coin texture per colour, drawn at 36 units in each row.
        /// </summary>
        private Texture2D[] _coin;
        /// <summary>
        /// A 1×1 white texture, tinted with GUI.color to draw the thin line under the title.
        /// </summary>
        private Texture2D _lineTex;
        private Texture2D _checkMark;
        private const float CoinRingPart = 0.238f; // the ring starts this fraction of the way in from the edge

        /// <summary>
        /// CursorKeep runs first and every frame while open. The token check below is throttled on
        /// its own timer.
        /// </summary>
        private void Update()
        {
            if (_open)
            {
                CursorKeep();
            }

            // Throttle: a check at time 10.0 sets the next one for 10.25, and frames before that
            // return here.
            if (Time.unscaledTime < _nextKeep) return;
            _nextKeep = Time.unscaledTime + 0.25f;
            try
            {
                Tokens.Keep();
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Token check failed: " + e.Message);
                // After a failure this overrides the 0.25 s set above, so a failing Tokens.Keep
                // runs and logs at most every 5 s.
                _nextKeep = Time.unscaledTime + 5f;
            }
        }

        private void LateUpdate()
        {
            // the game may reset its timer in its own Update, so set it again afterwards
            if (_open)
            {
                CursorKeep();
            }
        }

        /// <summary>
        /// Returns early when the state doesn't change, so a second close won't release the cursor
        /// again or restart the grace time.
        /// </summary>
        private void SetOpen(bool open)
        {
            if (_open == open) return;
            _open = open;
            InputBlock.Active = open;
            // Drops any hold in progress, so a half-finished hold can't fire after the window
            // reopens.
            CancelHold();
            if (open)
            {
                CursorTake();
            }
            else
            {
                // end any typing in the amount boxes before Unity forgets this window
                GUI.FocusControl(null);
                _focusedField = -1;
                for (int c = 0; c < _amount.Length; c++)
                {
                    // A box emptied while typing goes back to "1" on close, because DrawWindow,
                    // which usually refills it, won't run while the window is shut.
                    if (_amount[c].Length == 0) _amount[c] = "1";
                }
                // Sets InputBlock.GraceUntil to 0.25 s from now when the window closes.
                InputBlock.GraceUntil = Time.unscaledTime + 0.25f;
                CursorRelease();
            }
        }

        /// <summary>
        /// Raises the game's unlock timer at once, then applies the same per-frame settings that
        /// Update and LateUpdate repeat while open.
        /// </summary>
        private void CursorTake()
        {
            SetUnlockTimer(9999f);
            CursorKeep();
        }

        /// <summary>
        /// While open, this holds the game's cursor unlock timer at 1000 or more, unlocks and shows
        /// the system cursor, and asks the menu cursor not to hide. Each reflected step sits in its
        /// own try, so a missing or changed game member only skips that step.
        /// </summary>
        private void CursorKeep()
        {
            LookupGame();
            try
            {
                object cursor = _cursorInstance != null ? _cursorInstance.GetValue(null) : null;
                // The timer is written only when it has fallen below 1000. A value such as 9998.9
                // is left alone, so a write doesn't happen every frame.
                if (cursor != null && _cursorTimer != null && (float)_cursorTimer.GetValue(cursor) < 1000f)
                {
                    _cursorTimer.SetValue(cursor, 9999f);
                }
            }
            catch { }
            // Each property is written only when it differs from the wanted value.
            if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
            if (!Cursor.visible) Cursor.visible = true;
            // same for the menu's own cursor, while it is on screen
            try
            {
                var menuCursor = _menuCursorInstance != null ? _menuCursorInstance.GetValue(null) as UnityEngine.Object : null;
                // OverrideHide is called again each frame with 0.1 while the window is open, as
                // long as the menu cursor instance exists.
                if (menuCursor != null) _menuCursorHide?.Invoke(menuCursor, new object[] { 0.1f });
            }
            catch { }
        }

        /// <summary>
        /// Hides the system cursor and sets the game's unlock timer to 0.1 when a menu page is
        /// showing and to 0 otherwise. It then calls the menu cursor's OverrideHideReset.
        /// </summary>
        private void CursorRelease()
        {
            LookupGame();
            bool menuOpen = false;
            try
            {
                object menu = _menuInstance != null ? _menuInstance.GetValue(null) : null;
                // The as-cast gives the value the compile-time type UnityEngine.Object, so Unity's
                // overloaded != applies and a destroyed page counts as no page.
                menuOpen = menu != null && _menuCurrentPage?.GetValue(menu) as UnityEngine.Object != null;
            }
            catch { }
            Cursor.visible = false;
            SetUnlockTimer(menuOpen ? 0.1f : 0f);
            try
            {
                var menuCursor = _menuCursorInstance != null ? _menuCursorInstance.GetValue(null) as UnityEngine.Object : null;
                if (menuCursor != null) _menuCursorHideReset?.Invoke(menuCursor, null);
            }
            catch { }
        }

        /// <summary>
        /// Writes the unlock timer on the game's cursor instance, if the instance and the field
        /// were found.
        /// </summary>
        private void SetUnlockTimer(float value)
        {
            LookupGame();
            try
            {
                object cursor = _cursorInstance != null ? _cursorInstance.GetValue(null) : null;
                if (cursor != null) _cursorTimer?.SetValue(cursor, value);
            }
            catch { }
        }

        /// <summary>
        /// Runs its lookups only once. _lookupDone is set before the lookups, so types that aren't
        /// found are not searched for again, and their fields stay null.
        /// </summary>
        private void LookupGame()
        {
            if (_lookupDone) return;
            _lookupDone = true;
            Type cursorManager = AccessTools.TypeByName("CursorManager");
            _cursorInstance = cursorManager != null ? cursorManager.GetField("instance", AllStatic) : null;
            _cursorTimer = cursorManager != null ? cursorManager.GetField("unlockTimer", AllInst) : null;
            Type menuCursor = AccessTools.TypeByName("MenuCursor");
            _menuCursorInstance = menuCursor != null ? menuCursor.GetField("instance", AllStatic) : null;
            _menuCursorHide = menuCursor != null ? AccessTools.Method(menuCursor, "OverrideHide") : null;
            _menuCursorHideReset = menuCursor != null ? AccessTools.Method(menuCursor, "OverrideHideReset") : null;
            Type menuManager = AccessTools.TypeByName("MenuManager");
            _menuInstance = menuManager != null ? menuManager.GetField("instance", AllStatic) : null;
            _menuCurrentPage = menuManager != null ? menuManager.GetField("currentMenuPage", AllInst) : null;
        }

        /// <summary>
        /// Ends any hold. hotControl is cleared only if this hold still owns it, so a drag on some
        /// other control is left alone.
        /// </summary>
        private void CancelHold()
        {
            if (_holdControl != 0 && GUIUtility.hotControl == _holdControl) GUIUtility.hotControl = 0;
            _holdIndex = -1;
            _holdControl = 0;
        }

        private void OnGUI()
        {
            Event e = Event.current;
            // rawType still reports a release that another control or a hotControl filter has
            // hidden, so a release anywhere ends a timed hold. With a hold time of 0 this is
            // skipped, because HoldButton needs _holdIndex still set on MouseUp to fire.
            if (e.rawType == EventType.MouseUp && e.button == 0
                && _holdIndex >= 0 && Plugin.DeleteHoldTime.Value > 0)
            {
                CancelHold();
            }

            // the hotkey may move while the window is open, so act on its current value
            if (e.type == EventType.KeyDown && e.keyCode == Plugin.WindowKey.Value)
            {
                if (!_keyHeld)
                {
                    _toggleQueued = true;
                    _keyHeld = true;
                }
                // Consumes the key, so it doesn't also reach a focused text field or other GUI
                // code.
                e.Use();
            }
            else if (e.type == EventType.KeyUp && e.keyCode == Plugin.WindowKey.Value)
            {
                _keyHeld = false;
            }
            else if (_open && e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
            {
                _closeQueued = true;
                e.Use();
            }

            // Queued actions change what the rows draw. Applying them only in Layout keeps the
            // controls the same between a frame's Layout pass and its later passes.
            if (e.type == EventType.Layout)
            {
                HandleQueued();
            }

            // The queue above runs even while closed, so the hotkey can open the window.
            if (!_open) return;

            Styles();

            // Example: a 2560×1440 screen gives scale 1.333, so w=1920 and h=1080. At 720 lines
            // the scale is clamped up to 1.
            float scale = Mathf.Clamp(Screen.height / 1080f, 1f, 3f);
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));
            float w = Screen.width / scale;
            float h = Screen.height / scale;
            if (_rect.width < 1f)
            {
                // First open at 1920×1080 units: x=(1920−770)/2=575 and y=(1080−430)/2=325.
                _rect = new Rect((w - WinW) / 2f, (h - WinH) / 2f, WinW, WinH);
            }

            // GUI.Window returns the rect after any drag, and it is stored so the position carries
            // into the next frame.
            _rect = GUI.Window(733207, _rect, DrawWindow, "Token<color=#FF8C00>Manager</color>", _windowStyle);
        }

        /// <summary>
        /// Applies the queued toggle and close first, then one of each colour action, and logs any
        /// exception. Each slot is reset before its action runs, so a failing action isn't tried
        /// again on later frames. If a toggle and a close arrive in the same frame, the window ends
        /// closed.
        /// </summary>
        private void HandleQueued()
        {
            if (_toggleQueued)
            {
                _toggleQueued = false;
                SetOpen(!_open);
            }
            if (_closeQueued)
            {
                _closeQueued = false;
                SetOpen(false);
            }
            try
            {
                if (_useQueued >= 0)
                {
                    int c = _useQueued;
                    _useQueued = -1;
                    Settings.Use[c] = !Settings.Use[c];
                    Settings.Save();
                }
                if (_addQueued >= 0)
                {
                    int c = _addQueued;
                    _addQueued = -1;
                    // The value used is clamped and then written back, so the box shows what was
                    // added. An empty box adds 1 and shows "1".
                    int amount = Amount(c);
                    Tokens.Add(c, amount);
                    _amount[c] = amount.ToString();
                }
                if (_deleteQueued >= 0)
                {
                    int c = _deleteQueued;
                    _deleteQueued = -1;
                    // The hold that fired this delete is cleared before the token call.
                    CancelHold();
                    Tokens.DeleteColor(c);
                }
                if (_infiniteQueued >= 0)
                {
                    int c = _infiniteQueued;
                    _infiniteQueued = -1;
                    Tokens.ToggleInfinite(c);
                }
                if (_blockQueued >= 0)
                {
                    int c = _blockQueued;
                    _blockQueued = -1;
                    Settings.BlockRewards[c] = !Settings.BlockRewards[c];
                    Settings.Save();
                }
                if (_deleteAllQueued)
                {
                    _deleteAllQueued = false;
                    Tokens.DeleteAll();
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError(e);
            }
        }

        /// <summary>
        /// Turns box text into a count from 1 to 999. For example "" gives 1 and "42" gives 42. The
        /// box's three-character limit already keeps typed values at or below 999.
        /// </summary>
        private int Amount(int c)
        {
            int n;
            if (!int.TryParse(_amount[c], out n)) return 1;
            return Mathf.Clamp(n, 1, 999);
        }

        // Only digits, and never a leading 0
        private static string CleanAmount(string typed)
        {
            var kept = new StringBuilder(3);
            foreach (char ch in typed)
            {
                if (!char.IsDigit(ch)) continue;
                if (kept.Length == 0 && ch == '0') continue;
                kept.Append(ch);
            }
            return kept.ToString();
        }

        /// <summary>
        /// Window body. IMGUI calls it once for each event, so every layout call must run in the
        /// same order on every pass.
        /// </summary>
        private void DrawWindow(int id)
        {
            Event e = Event.current;

            // A faint orange rule at y=42, along the bottom of the 42-unit drag strip set at the
            // end.
            GUI.color = new Color(1f, 0.55f, 0f, 0.35f);
            GUI.DrawTexture(new Rect(3f, 42f, WinW - 6f, 1f), _lineTex);
            GUI.color = Color.white;

            GUILayout.BeginHorizontal();
            GUILayout.Label("Your tokens", _headerStyle);
            GUILayout.FlexibleSpace();
            GUILayout.Label("Hold × to delete", _hintStyle);
            GUILayout.EndHorizontal();

            // A null list means the tokens aren't loaded. The rows are still drawn, but disabled
            // and showing 0.
            List<int> counts = Tokens.List();
            if (counts == null)
            {
                GUILayout.Space(20f);
                GUILayout.Label("Your tokens are not loaded yet. Start the game to the main menu first.", _smallStyle);
            }

            int holdMs = Plugin.DeleteHoldTime.Value;
            // Row sets this when its box has focus. It is stored only after all rows, so each Row
            // reads the value from the previous pass.
            int focused = -1;
            for (int c = 0; c < 4; c++)
            {
                Row(c, holdMs, counts != null, ref focused);
            }
            _focusedField = focused;
            for (int c = 0; c < 4; c++)
            {
                // Once a box loses focus, an empty entry goes back to "1".
                if (_amount[c].Length == 0 && _focusedField != c) _amount[c] = "1";
            }

            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            Rect delAllRect = GUILayoutUtility.GetRect(DeleteAllContent, _outlineStyle, GUILayout.Width(160f), GUILayout.Height(30f));
            // Enabled only when tokens are loaded and NormalTotal is above 0. Otherwise HoldButton
            // draws it faded.
            if (HoldButton(delAllRect, DeleteAllContent, DeleteAllIndex, holdMs, counts != null && Tokens.NormalTotal() > 0))
            {
                _deleteAllQueued = true;
            }
            // Middle of the line between the two buttons
            GUILayout.FlexibleSpace();
            GUILayout.Label(string.Format("{0} = close", Plugin.WindowKey.Value), _keyHintStyle, GUILayout.Height(30f));
            GUILayout.Space(12f);
            if (GUILayout.Button("Close", _outlineStyle, GUILayout.Width(100f), GUILayout.Height(30f)))
            {
                // Close takes the same queued path as the hotkey, so SetOpen runs on the next
                // Layout event.
                _toggleQueued = true;
            }
            GUILayout.EndHorizontal();

            // A click that no control took clears the focus
            if (e.type == EventType.MouseDown && e.button == 0)
            {
                GUI.FocusControl(null);
            }
            // The drag area is the 42-unit title strip. The 10000 width covers any window width
            // and is clipped to the window.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 42f));
        }

        /// <summary>
        /// One colour's row. The coin, name, Redeem button, amount box and Add button go left to
        /// right from the row's left edge. The × and both checkboxes are placed right to left from
        /// the row's right edge.
        /// </summary>
        private void Row(int c, int holdMs, bool loaded, ref int focused)
        {
            Event e = Event.current;
            // Reserves the row in the layout. All controls inside are placed with fixed rects
            // relative to it and centred on mid.
            Rect r = GUILayoutUtility.GetRect(10f, RowH, GUILayout.ExpandWidth(true), GUILayout.Height(RowH));
            GUILayout.Space(8f);
            if (e.type == EventType.Repaint) _rowStyle.Draw(r, false, false, false, false);

            float x = r.x + 12f;
            float mid = r.y + RowH / 2f;

            if (e.type == EventType.Repaint) GUI.DrawTexture(new Rect(x, mid - 18f, 36f, 36f), _coin[c]);
            x += 36f + 10f;

            // With nothing loaded the count shows as 0, and the × stays disabled.
            int normal = loaded ? Tokens.NormalCount(c) : 0;
            GUIContent name = new GUIContent(Tokens.Names[c]);
            // Example: 1 gives "1 token", 0 gives "0 tokens", and 3 gives "3 tokens".
            GUIContent cnt = new GUIContent(string.Format("{0} token{1}", normal, normal == 1 ? "" : "s"));
            float nameH = _colorNameStyle[c].CalcHeight(name, 110f);
            float cntH = _countStyle.CalcHeight(cnt, 110f);
            // Centres the two labels as one block. With nameH 22 and cntH 16 the name starts 19
            // above mid.
            float colorY = mid - (nameH + cntH) / 2f;
            GUI.Label(new Rect(x, colorY, 110f, nameH), name, _colorNameStyle[c]);
            GUI.Label(new Rect(x, colorY + nameH, 110f, cntH), cnt, _countStyle);
            x += 110f + 12f;

            // Disables every control in the row until tokens load. It is set back to true at the
            // end of the row.
            GUI.enabled = loaded;
            bool used = Plugin.IsUsed(c);
            if (GUI.Button(new Rect(x, mid - 15f, 104f, 30f), used ? "Redeem" : "Don't redeem", used ? _filledStyle : _outlineStyle))
            {
                _useQueued = c;
            }
            x += 104f + 16f;

            // Enter or keypad Enter ends typing in the focused box. The event is used, so the text
            // field doesn't also get it.
            if (_focusedField == c
                && e.type == EventType.KeyDown
                && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter))
            {
                GUI.FocusControl(null);
                e.Use();
            }
            string fieldName = "TokenAmount" + c;
            GUI.SetNextControlName(fieldName);
            // The three-character limit keeps typed amounts at or below 999, and CleanAmount then
            // strips anything that isn't a digit.
            string typed = GUI.TextField(new Rect(x, mid - 15f, 52f, 30f), _amount[c], 3, _fieldStyle);
            _amount[c] = CleanAmount(typed);
            if (GUI.GetNameOfFocusedControl() == fieldName) focused = c;
            x += 52f + 6f;

            if (GUI.Button(new Rect(x, mid - 15f, 60f, 30f), "Add", _outlineStyle))
            {
                _addQueued = c;
            }

            // The × sits 12 units in from the row's right edge. The checkboxes are measured
            // leftwards from its x.
            Rect delRect = new Rect(r.xMax - 12f - 38f, mid - 15f, 38f, 30f);
            if (HoldButton(delRect, XContent, c, holdMs, loaded && normal > 0))
            {
                _deleteQueued = c;
            }
            // Then "Infinite" to the left of the × …
            float infW = _checkLabelStyle.CalcSize(InfiniteContent).x;
            Rect infLabel = new Rect(delRect.x - 16f - infW, mid - 10f, infW, 20f);
            Rect infBox = new Rect(infLabel.x - 8f - 18f, mid - 9f, 18f, 18f);
            if (CheckboxAt(infBox, infLabel, Plugin.IsInfinite(c), InfiniteContent))
            {
                _infiniteQueued = c;
            }
            // … and "Don't receive" to the left of that
            float blockW = _checkLabelStyle.CalcSize(BlockContent).x;
            Rect blockLabel = new Rect(infBox.x - 22f - blockW, mid - 10f, blockW, 20f);
            Rect blockBox = new Rect(blockLabel.x - 8f - 18f, mid - 9f, 18f, 18f);
            if (CheckboxAt(blockBox, blockLabel, Plugin.IsBlocked(c), BlockContent))
            {
                _blockQueued = c;
            }
            GUI.enabled = true;
        }

        // One checkbox: a dark square with a grey outline, orange outline when
        // hovered, and a drawn tick when on. Clicking the label toggles it too
        private bool CheckboxAt(Rect box, Rect label, bool on, GUIContent text)
        {
            bool clicked = GUI.Button(box, GUIContent.none, _checkStyle);
            if (on && Event.current.type == EventType.Repaint)
            {
                GUI.DrawTexture(box, _checkMark);
            }
            if (GUI.Button(label, text, _checkLabelStyle)) clicked = true;
            return clicked;
        }

        /// <summary>
        /// Like GUI.Button, but does the action only after holdMs of pressing.
        /// Returns true once, on the frame the hold reaches holdMs.
        /// </summary>
        private bool HoldButton(Rect r, GUIContent content, int index, int holdMs, bool usable)
        {
            // The ID is taken before the early return for a disabled button, so every control
            // after it gets the same ID in every pass.
            int id = GUIUtility.GetControlID(DeleteHash, FocusType.Passive);
            Event e = Event.current;
            bool mine = _holdIndex == index;
            bool fire = false;

            // A disabled button ends its own hold and is drawn at 35% opacity, with no hover or
            // press state.
            if (!usable)
            {
                if (mine) CancelHold();
                if (e.type == EventType.Repaint)
                {
                    Color c = GUI.color;
                    GUI.color = new Color(1f, 1f, 1f, 0.35f);
                    _outlineStyle.Draw(r, content, false, false, false, false);
                    GUI.color = c;
                }
                return false;
            }

            // GetTypeForControl hides mouse events from this control while another control owns
            // hotControl.
            switch (e.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    if (e.button == 0 && r.Contains(e.mousePosition))
                    {
                        // Taking hotControl sends the later drag and release events here, even
                        // after the pointer leaves the button.
                        GUIUtility.hotControl = id;
                        _holdIndex = index;
                        _holdControl = id;
                        _holdStart = Time.unscaledTime;
                        e.Use();
                    }
                    break;

                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id) e.Use(); // keep drags away from the window
                    break;

                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id || mine)
                    {
                        // With no hold time it acts like a plain button and fires on a release
                        // inside its rect.
                        if (holdMs <= 0 && mine && r.Contains(e.mousePosition)) fire = true;
                        CancelHold();
                        GUIUtility.hotControl = 0;
                        e.Use();
                    }
                    break;

                case EventType.Repaint:
                {
                    bool over = r.Contains(e.mousePosition);
                    // Moving the pointer off a timed hold cancels it on the next repaint, so the
                    // hold has to finish with the pointer over the button.
                    if (mine && holdMs > 0 && !over)
                    {
                        CancelHold();
                        mine = false;
                    }
                    _outlineStyle.Draw(r, content, over, mine, false, false);
                    if (mine && holdMs > 0)
                    {
                        // Example: holdMs 1000 with 0.4 s held gives frac 0.4, so the left 40%
                        // shows the solid fill.
                        float frac = Mathf.Clamp01((Time.unscaledTime - _holdStart) * 1000f / holdMs);
                        if (frac > 0f)
                        {
                            // The group clips the fill to the left part of the button. The fill is
                            // still drawn at full size, so its text lines up with the outline text
                            // beneath.
                            GUI.BeginGroup(new Rect(r.x, r.y, r.width * frac, r.height));
                            _holdFillStyle.Draw(new Rect(0f, 0f, r.width, r.height), content, false, false, false, false);
                            GUI.EndGroup();
                        }
                        // Fires on the repaint that reaches full. DrawWindow then queues the
                        // action, and HandleQueued applies it on the next Layout event.
                        if (frac >= 1f)
                        {
                            fire = true;
                            CancelHold();
                        }
                    }
                    break;
                }
            }
            return fire;
        }

        private void Styles()
        {
            // _windowStyle serves as the built flag, because it is the first style assigned below.
            if (_windowStyle != null) return;

            // A 64-pixel rounded panel with a 14-pixel radius, a 3-pixel orange border and a
            // nearly opaque dark fill. The border offsets below keep the corners from stretching.
            var back = Rounded(64, 14f, 3f, new Color32(0x18, 0x1a, 0x22, 0xf2), Orange);
            // The top padding of 52 leaves room for the title strip, and the content offset of −40
            // lifts the title text into it.
            _windowStyle = new GUIStyle(GUI.skin.window)
            {
                fontSize = 17,
                fontStyle = FontStyle.Bold,
                richText = true,
                alignment = TextAnchor.UpperCenter,
                border = new RectOffset(18, 18, 18, 18),
                padding = new RectOffset(18, 18, 52, 16),
                contentOffset = new Vector2(0f, -40f)
            };
            _windowStyle.normal.background = back;
            _windowStyle.onNormal.background = back;
            _windowStyle.normal.textColor = Color.white;
            _windowStyle.onNormal.textColor = Color.white;

            _lineTex = new Texture2D(1, 1) { hideFlags = HideFlags.HideAndDontSave };
            _lineTex.SetPixel(0, 0, Color.white);
            _lineTex.Apply();

            _headerStyle = new GUIStyle(GUI.skin.label) { fontSize = 17, fontStyle = FontStyle.Bold, margin = new RectOffset(0, 0, 4, 8) };
            _headerStyle.normal.textColor = Color.white;
            _hintStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 12,
                wordWrap = false,
                alignment = TextAnchor.MiddleRight,
                margin = _headerStyle.margin,
                padding = new RectOffset(0, 0, 0, 0)
            };
            _hintStyle.normal.textColor = Grey;
            // Gives the hint the header's line height, so the two labels line up in their shared
            // horizontal row.
            _hintStyle.fixedHeight = _headerStyle.CalcHeight(new GUIContent("Ag"), 300f);
            _smallStyle = new GUIStyle(GUI.skin.label) { fontSize = 12, wordWrap = true, margin = new RectOffset(4, 4, 2, 4), padding = new RectOffset(0, 0, 1, 4), clipping = TextClipping.Overflow };
            _smallStyle.normal.textColor = Grey;

            _countStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 12,
                wordWrap = false,
                margin = new RectOffset(0, 0, 0, 0),
                padding = new RectOffset(0, 0, 0, 0)
            };
            _countStyle.normal.textColor = Grey;

            _colorNameStyle = new GUIStyle[4];
            _coin = new Texture2D[4];
            for (int c = 0; c < 4; c++)
            {
                _colorNameStyle[c] = new GUIStyle(GUI.skin.label)
                {
                    fontSize = 15,
                    fontStyle = FontStyle.Bold,
                    wordWrap = false,
                    margin = new RectOffset(0, 0, 4, 0),
                    padding = new RectOffset(0, 0, 0, 2)
                };
                _colorNameStyle[c].normal.textColor = Tokens.ColorOf[c];
                _coin[c] = Coin(72, Tokens.CoinMain[c], Tokens.CoinRing[c]);
            }

            // Fill and border use the same colour, so the row background has no visible outline.
            var rowBack = Rounded(32, 9f, 0f, new Color32(0x26, 0x28, 0x33, 0xff), new Color32(0x26, 0x28, 0x33, 0xff));
            _rowStyle = new GUIStyle
            {
                border = new RectOffset(12, 12, 12, 12),
                padding = new RectOffset(12, 12, 9, 9),
                margin = new RectOffset(0, 0, 0, 8)
            };
            _rowStyle.normal.background = rowBack;

            // Button colours and rounded fill/border textures used in Button roles throughout here and in styles below
            var orangeButton = Rounded(32, 8f, 0f, Orange, Orange);
            _filledStyle = Button(13, orangeButton,
                Rounded(32, 8f, 0f, new Color32(0xff, 0xaa, 0x3c, 0xff), new Color32(0xff, 0xaa, 0x3c, 0xff)),
                Rounded(32, 8f, 0f, new Color32(0xdc, 0x73, 0x00, 0xff), new Color32(0xdc, 0x73, 0x00, 0xff)),
                Dark);
            // Outline buttons have a transparent fill when idle. Hover and press add orange fill
            // at alpha 0x28 and 0x50 behind the same orange border.
            _outlineStyle = Button(13, Rounded(32, 8f, 2f, new Color32(0xff, 0x8c, 0x00, 0x00), Orange),
                Rounded(32, 8f, 2f, new Color32(0xff, 0x8c, 0x00, 0x28), Orange),
                Rounded(32, 8f, 2f, new Color32(0xff, 0x8c, 0x00, 0x50), Orange), Orange);
            _outlineStyle.margin = new RectOffset(4, 4, 6, 6);
            _filledStyle.margin = _outlineStyle.margin;
            // The hold fill is solid orange with dark text, so the part revealed by HoldButton's
            // clip reads as filled.
            _holdFillStyle = Button(_outlineStyle.fontSize, orangeButton, orangeButton, orangeButton, Dark);

            var fieldBack = Rounded(32, 8f, 1f, new Color32(0x26, 0x28, 0x33, 0xff), new Color32(0x3d, 0x40, 0x50, 0xff));
            var fieldFocus = Rounded(32, 8f, 1f, new Color32(0x26, 0x28, 0x33, 0xff), Orange);
            // Text colour and background are set for hover and focus too. A focused box gets the
            // orange border.
            _fieldStyle = new GUIStyle(GUI.skin.textField)
            {
                fontSize = 14,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter,
                border = new RectOffset(10, 10, 10, 10),
                padding = new RectOffset(6, 6, 6, 6),
                margin = _outlineStyle.margin
            };
            _fieldStyle.normal.background = fieldBack;
            _fieldStyle.hover.background = fieldBack;
            _fieldStyle.focused.background = fieldFocus;
            _fieldStyle.onNormal.background = fieldBack;
            _fieldStyle.onFocused.background = fieldFocus;
            _fieldStyle.normal.textColor = Color.white;
            _fieldStyle.hover.textColor = Color.white;
            _fieldStyle.focused.textColor = Color.white;
            _fieldStyle.onFocused.textColor = Color.white;
            var checkBack = Rounded(32, 6f, 2f, new Color32(0x26, 0x28, 0x33, 0xff), new Color32(0x3d, 0x40, 0x50, 0xff));
            var checkOn = Rounded(32, 6f, 2f, new Color32(0x26, 0x28, 0x33, 0xff), Orange);

            // A style with no text and no font. Only the background changes, to an orange outline
            // on hover or press.
            _checkStyle = new GUIStyle
            {
                border = new RectOffset(8, 8, 8, 8),
                margin = new RectOffset(0, 8, 12, 12)
            };
            _checkStyle.normal.background = checkBack;
            _checkStyle.hover.background = checkOn;
            _checkStyle.active.background = checkOn;
            _checkMark = Tick(64);
            _checkLabelStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 13,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleLeft,
                wordWrap = false,
                margin = new RectOffset(0, 0, 12, 12),
                padding = new RectOffset(0, 0, 0, 0)
            };
            _checkLabelStyle.normal.textColor = Light;
            _checkLabelStyle.hover.textColor = Color.white;
            _keyHintStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 12,
                alignment = TextAnchor.MiddleCenter,
                wordWrap = false,
                margin = _outlineStyle.margin
            };
            _keyHintStyle.normal.textColor = Light;
        }

        /// <summary>
        /// Builds a button style from three state textures. The focused state reuses the normal
        /// texture, and one text colour serves every state.
        /// </summary>
        private static GUIStyle Button(int fontSize, Texture2D normal, Texture2D hover, Texture2D active, Color text)
        {
            var s = new GUIStyle(GUI.skin.button);
            s.fontSize = fontSize;
            s.fontStyle = FontStyle.Bold;
            s.alignment = TextAnchor.MiddleCenter;
            s.border = new RectOffset(10, 10, 10, 10);
            s.normal.background = normal;
            s.hover.background = hover;
            s.active.background = active;
            s.focused.background = normal;
            s.normal.textColor = text;
            s.hover.textColor = text;
            s.active.textColor = text;
            s.focused.textColor = text;
            return s;
        }

        // A coin: solid colour with a ring in a second colour towards the edge
        private static Texture2D Coin(int size, Color main, Color ring)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            var pix = new Color[size * size];
            float c = size / 2f;
            float r = size / 2f - 1f;
            float rimStart = r * (1f - CoinRingPart);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(c, c));
                    Color col = Color.Lerp(main, ring, Mathf.Clamp01(d - rimStart + 0.5f));
                    col.a = Mathf.Clamp01(r - d + 0.5f); // soft anti-aliased edge
                    pix[y * size + x] = col;
                }
            }
            tex.SetPixels(pix);
            // Uploads without mipmaps and drops the CPU copy of the pixels. They aren't changed
            // again.
            tex.Apply(false, true);
            return tex;
        }

        // A little orange tick: two strokes meeting at the elbow
        private static Texture2D Tick(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            var pix = new Color[size * size];
            Vector2 a = new Vector2(0.22f, 0.50f) * size; // the short end
            Vector2 b = new Vector2(0.42f, 0.30f) * size; // the elbow
            Vector2 d = new Vector2(0.78f, 0.72f) * size; // the tall end
            float half = size * 0.075f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    var p = new Vector2(x + 0.5f, y + 0.5f);
                    float dist = Mathf.Min(SegDist(p, a, b), SegDist(p, b, d));
                    float cov = Mathf.Clamp01(half - dist + 0.5f);
                    pix[y * size + x] = new Color(Orange.r, Orange.g, Orange.b, cov);
                }
            }
            tex.SetPixels(pix);
            tex.Apply(false, true);
            return tex;
        }

        /// <summary>
        /// Distance from p to segment ab. The projection t is clamped to 0 to 1, so points past
        /// either end measure to that end.
        /// </summary>
        private static float SegDist(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude);
            return Vector2.Distance(p, a + ab * t);
        }

        /// <summary>
        /// Rounded-square texture built from a signed distance. d is the distance to a square
        /// shrunk by radius, so the visible edge lies where d equals radius. Pixels more than half
        /// a pixel outside are clear, and within borderWidth of the edge the colour blends from
        /// border to fill. Example with size 32 and radius 8: pixel (0.5,16.5) gives d=7.5,
        /// coverage 0.5, opaque and in border colour. Corner pixel (0.5,0.5) gives coverage −2.6,
        /// which is clear.
        /// </summary>
        private static Texture2D Rounded(int size, float radius, float borderWidth, Color fill, Color border)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            var pix = new Color[size * size];
            float c = size / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - c) - (c - radius);
                    float dy = Mathf.Abs(y + 0.5f - c) - (c - radius);
                    float d = new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f)).magnitude + Mathf.Min(Mathf.Max(dx, dy), 0f);
                    float coverage = radius - d;
                    if (coverage <= -0.5f)
                    {
                        pix[y * size + x] = Color.clear;
                        continue;
                    }
                    Color col = borderWidth > 0f
                        ? Color.Lerp(border, fill, Mathf.Clamp01(coverage - borderWidth + 0.5f))
                        : fill;
                    // Multiplying keeps the fill's own alpha. For example the window's 0xf2 fill
                    // stays slightly see-through, and a zero-alpha fill stays invisible.
                    col.a *= Mathf.Clamp01(coverage + 0.5f);
                    pix[y * size + x] = col;
                }
            }
            tex.SetPixels(pix);
            tex.Apply(false, true);
            return tex;
        }
    }
}

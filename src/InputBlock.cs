using HarmonyLib;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace TokenManager
{
    // Blocks game input (and mouse-look) while the window is open
    internal static class InputBlock
    {
        /// <summary>
        /// Only instance methods declared on InputManager itself are matched; static and inherited
        /// overloads are never patched.
        /// </summary>
        private const BindingFlags All = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static bool Active;

        // ...and for a short moment after closing. Game code often checks an input from an Update()
        // that has already run this frame; the grace period makes sure the key press that closed
        // the window does not also reach the game.
        public static float GraceUntil;
        /// <summary>
        /// Unscaled time, so the grace period still runs out while the game is paused with a time
        /// scale of 0.
        /// </summary>
        private static bool PressBlocked => Active || Time.unscaledTime < GraceUntil;

        // the InputManager methods that return input states
        private static readonly string[] Methods =
        {
            "KeyDown", "KeyUp", "KeyHold", "KeyPullAndPush", "KeyPullAndPushAnalog",
            "GetMovement", "GetMovementX", "GetMovementY", "GetScrollY", "GetMouseX", "GetMouseY", "GetRawMouseDelta",
        };

        public static void Install(Harmony harmony)
        {
            int count = 0;
            var inputType = AccessTools.TypeByName("InputManager");
            if (inputType == null)
            {
                Plugin.Log.LogWarning("InputManager not found - game input is not blocked while the window is open.");
            }
            else
            {
                foreach (var method in inputType.GetMethods(All).Where(x => Methods.Contains(x.Name)))
                {
                    string prefix;
                    // Only a bool-returning KeyDown gets the grace period. A listed method
                    // returning anything other than bool, float or Vector2 is left unpatched and
                    // not counted.
                    if (method.Name == "KeyDown" && method.ReturnType == typeof(bool)) prefix = nameof(KeyDownPrefix); // during the grace period
                    else if (method.ReturnType == typeof(bool)) prefix = nameof(BoolPrefix);
                    else if (method.ReturnType == typeof(float)) prefix = nameof(FloatPrefix);
                    else if (method.ReturnType == typeof(Vector2)) prefix = nameof(Vector2Prefix);
                    else continue;

                    // A failing overload is logged and skipped so the rest still get patched;
                    // count includes only successful patches.
                    try
                    {
                        harmony.Patch(method, prefix: new HarmonyMethod(typeof(InputBlock), prefix));
                        count++;
                    }
                    catch (Exception e)
                    {
                        Plugin.Log.LogWarning("Could not block InputManager." + method.Name + ": " + e.Message);
                    }
                }
            }

            // the game's own Unlock is skipped while the window is open
            var cursorType = AccessTools.TypeByName("CursorManager");
            // If either the type or the method is missing, the cursor is left unpatched without a
            // warning.
            var unlockMethod = cursorType != null ? AccessTools.Method(cursorType, "Unlock") : null;
            if (unlockMethod != null)
            {
                try
                {
                    harmony.Patch(unlockMethod, prefix: new HarmonyMethod(typeof(InputBlock), nameof(UnlockPrefix)));
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning("Could not patch CursorManager.Unlock: " + e.Message);
                }
            }

            Plugin.Log.LogInfo($"Input block ready ({count} input methods).");
        }

        // KeyDown: false while the window is open and during the grace period after closing
        private static bool KeyDownPrefix(ref bool __result)
        {
            // Returning false skips the original method, so the caller sees __result instead.
            if (!PressBlocked) return true;
            __result = false;
            return false;
        }

        // all other key methods: false while the window is open
        private static bool BoolPrefix(ref bool __result)
        {
            // Key-up, hold and axis states are blocked only while Active, not during the grace
            // period.
            if (!Active) return true;
            __result = false;
            return false;
        }

        private static bool FloatPrefix(ref float __result)
        {
            if (!Active) return true;
            __result = 0f;
            return false;
        }

        private static bool Vector2Prefix(ref Vector2 __result)
        {
            if (!Active) return true;
            __result = Vector2.zero;
            return false;
        }

        // skipped while the window is open - a game Unlock passes through while it is closed
        private static bool UnlockPrefix() => !Active;
    }
}

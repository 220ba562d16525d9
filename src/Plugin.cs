/*
 * Sets up the plugin when it loads: it binds the window key and delete hold time, snaps the hold
 * time to 50 ms steps, clears orphaned config entries, loads Settings, installs the input and
 * token patches, then creates a hidden GameObject hosting Fenster. Log and Instance are assigned
 * first so the later calls can use them.
 */
using System;
using System.Collections;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace TokenManager
{
    [BepInPlugin("fenbevo.tokenmanager", "TokenManager", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;
        internal static Plugin Instance;

        // config entries
        internal static ConfigEntry<KeyCode> WindowKey;
        internal static ConfigEntry<int> DeleteHoldTime;

        private void Awake()
        {
            Log = Logger;
            Instance = this;

            WindowKey = Config.Bind("General", "Window Key", KeyCode.F7, "Key to open/close the window");
            DeleteHoldTime = Config.Bind("General", "Delete Hold Time", 800,
                new ConfigDescription("How long (in ms) you have to hold the × button or \"Delete all tokens\" to delete (0 - 2000, in steps of 50). 0 = delete with one click.",
                    new AcceptableValueRange<int>(0, 2000)));
            // A hand-edited 830 becomes 850 here (830/50 = 16.6, rounds to 17, times 50).
            SnapHoldTime();
            DeleteHoldTime.SettingChanged += (s, e) => SnapHoldTime();
            RemoveOldConfigEntries();
            Settings.Load();

            // patches
            var harmony = new Harmony("fenbevo.tokenmanager");
            InputBlock.Install(harmony);
            Tokens.Install(harmony);

            // hidden persistent object that hosts the window
            var go = new GameObject("TokenManager");
            // Keeps the window host alive across scene loads, and hides it from the hierarchy.
            DontDestroyOnLoad(go);
            go.hideFlags = HideFlags.HideAndDontSave;
            go.AddComponent<Fenster>();

            Log.LogInfo($"TokenManager loaded. Window key: {WindowKey.Value}");
        }

        /// <summary>
        /// Colors outside 0 to 3 return false instead of indexing past the settings arrays.
        /// </summary>
        internal static bool IsUsed(int color) => color >= 0 && color < 4 && Settings.Use[color];
        // color blocks rewards
        internal static bool IsBlocked(int color) => color >= 0 && color < 4 && Settings.BlockRewards[color];
        /// <summary>
        /// Has no upper bound, so any color equal to InfiniteColor counts, and a negative
        /// InfiniteColor matches nothing.
        /// </summary>
        internal static bool IsInfinite(int color) => color >= 0 && Settings.InfiniteColor == color;

        // clean up leftover config entries from older versions
        private void RemoveOldConfigEntries()
        {
            try
            {
                var prop = AccessTools.Property(typeof(ConfigFile), "OrphanedEntries");
                // If the property is not found, prop is null and nothing is cleared.
                if (prop?.GetValue(Config) is IDictionary orphaned && orphaned.Count > 0)
                {
                    orphaned.Clear();
                    Config.Save();
                }
            }
            catch (Exception e) { Log.LogWarning("Cleaning the config failed: " + e.Message); } // optional
        }

        // hold time in steps of 50 ms
        private static void SnapHoldTime()
        {
            var value = DeleteHoldTime.Value;
            var snapped = Mathf.Clamp(Mathf.RoundToInt(value / 50f) * 50, 0, 2000);
            // This write fires SettingChanged again, but the snapped value rounds to itself, so
            // the second pass writes nothing.
            if (snapped != value) DeleteHoldTime.Value = snapped;
        }
    }
}

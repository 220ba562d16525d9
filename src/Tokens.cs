using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace TokenManager
{
    // The player's tokens, which live in the game's TokenBank: one list entry a token, its value
    // the colour 0..3
    internal static class Tokens
    {
        internal static readonly string[] Names = { "Red", "Green", "Blue", "Yellow" };
        internal static readonly Color[] ColorOf =
        {
            new Color32(0xff, 0x5a, 0x5a, 0xff), new Color32(0x5a, 0xdc, 0x6e, 0xff),
            new Color32(0x5a, 0x96, 0xff, 0xff), new Color32(0xff, 0xd2, 0x3c, 0xff),
        };
        internal static readonly Color[] CoinMain =
        {
            new Color32(0xe6, 0x3c, 0x3c, 0xff), new Color32(0x3c, 0xc8, 0x50, 0xff),
            new Color32(0x3c, 0x78, 0xf0, 0xff), new Color32(0xf5, 0xc8, 0x28, 0xff),
        };
        // each ring a darker shade of its coin
        internal static readonly Color[] CoinRing =
        {
            new Color32(0x96, 0x1e, 0x1e, 0xff), new Color32(0x1e, 0x82, 0x32, 0xff),
            new Color32(0x1e, 0x46, 0xa0, 0xff), new Color32(0xa5, 0x82, 0x14, 0xff),
        };

        private static FieldInfo _bankInstance;
        private static FieldInfo _bankTokens;

        public static void Install(Harmony harmony)
        {
            var bankType = AccessTools.TypeByName("TokenBank");
            if (bankType == null)
            {
                Plugin.Log.LogWarning("TokenBank not found - the tokens can't be shown or changed.");
                return;
            }
            _bankInstance = AccessTools.Field(bankType, "instance");
            _bankTokens = AccessTools.Field(bankType, "tokens");
            Patch(harmony, bankType, "Reward", nameof(RewardPrefix));
            Patch(harmony, bankType, "Redeem", nameof(RedeemPrefix));
        }

        // A failing patch is logged, and the other still gets patched.
        private static void Patch(Harmony harmony, Type bankType, string name, string prefix)
        {
            try
            {
                harmony.Patch(AccessTools.Method(bankType, name), prefix: new HarmonyMethod(typeof(Tokens), prefix));
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Could not patch TokenBank." + name + ": " + e.Message);
            }
        }

        // "Don't receive": the reward is skipped
        private static bool RewardPrefix(int color) => !Plugin.IsBlocked(color);

        // "Don't redeem" refuses, "Infinite" redeems without taking a token
        private static bool RedeemPrefix(int color, ref bool __result)
        {
            if (!Plugin.IsUsed(color))
            {
                __result = false;
                return false;
            }
            if (Plugin.IsInfinite(color))
            {
                __result = true;
                return false;
            }
            return true;
        }

        // the game's own list, or null while the game has not loaded it
        internal static List<int> List()
        {
            object bank = _bankInstance?.GetValue(null);
            return bank != null ? _bankTokens.GetValue(bank) as List<int> : null;
        }

        internal static int NormalCount(int c) => List()?.Count(t => t == c) ?? 0;
        internal static int NormalTotal() => List()?.Count(t => t >= 0 && t < 4) ?? 0;

        // straight into the list, so "Don't receive" doesn't stop the player's own adding
        internal static void Add(int c, int amount) => List()?.AddRange(Enumerable.Repeat(c, amount));
        internal static void DeleteColor(int c) => List()?.RemoveAll(t => t == c);
        internal static void DeleteAll() => List()?.RemoveAll(t => t >= 0 && t < 4);

        // one infinite colour at a time; clicking it again turns it off
        internal static void ToggleInfinite(int c)
        {
            Settings.InfiniteColor = Settings.InfiniteColor == c ? -1 : c;
            Settings.Save();
        }

        // an infinite colour always has a token to redeem
        internal static void Keep()
        {
            var list = List();
            int c = Settings.InfiniteColor;
            if (c >= 0 && list != null && !list.Contains(c)) list.Add(c);
        }
    }
}

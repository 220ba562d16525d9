/*
 * Keeps three per-colour choices in static fields and in a small text file in the config folder.
 * Load resets them to defaults and then overrides any read from name = value lines; Save writes
 * all three back in that form. The fields are null until Load runs.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;

namespace TokenManager
{
    // What the window sets per colour, kept in a plain text file beside the plug-in's .cfg
    internal static class Settings
    {
        internal static bool[] Use;
        internal static bool[] BlockRewards;
        internal static int InfiniteColor;

        private static string FilePath => Path.Combine(Paths.ConfigPath, "fenbevo.tokenmanager.settings.txt");

        internal static void Load()
        {
            // the game redeems every colour, receives every colour, and none is infinite
            Use = new[] { true, true, true, true };
            BlockRewards = new bool[4];
            InfiniteColor = -1;
            if (!File.Exists(FilePath)) return;
            try
            {
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var parts = line.Split('=');
                    // A line without exactly one equals sign is skipped, and an unknown name falls
                    // through the switch.
                    if (parts.Length != 2) continue;
                    string value = parts[1].Trim();
                    switch (parts[0].Trim())
                    {
                        case "Use": Use = Bools(value); break;
                        case "BlockRewards": BlockRewards = Bools(value); break;
                        case "InfiniteColor": InfiniteColor = int.Parse(value); break;
                    }
                }
            }
            catch (Exception e)
            {
                // A bad value stops the read at that line, so names read before it keep the values
                // read.
                Plugin.Log.LogWarning("Reading the settings failed, using the defaults for the rest: " + e.Message);
            }
        }

        internal static void Save()
        {
            // string.Join writes bools as True or False, which bool.Parse reads back regardless of
            // case.
            File.WriteAllLines(FilePath, new[]
            {
                "Use = " + string.Join(",", Use),
                "BlockRewards = " + string.Join(",", BlockRewards),
                "InfiniteColor = " + InfiniteColor,
            });
        }

        // four values, or the line is wrong
        private static bool[] Bools(string value)
        {
            // "true, false, true, true" gives four values; three or five throw, and Load's catch
            // reports it.
            var bools = value.Split(',').Select(x => bool.Parse(x.Trim())).ToArray();
            if (bools.Length != 4) throw new FormatException("4 values expected: " + value);
            return bools;
        }
    }
}

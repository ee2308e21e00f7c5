/*
 * Checks that, once the plug-in has loaded, its .cfg holds eleven settings with their defaults and
 * the range "From 0 to 1", that values already in the file were read into the settings, and that
 * Harmony patches under the plug-in's id are on six game methods. ReadCfg turns the file's lines
 * into a map from "Section/Key" to default, range and value. The "Loaded plug-in" collection runs
 * these tests against one shared loaded plug-in.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameNetcodeStuff;
using HarmonyLib;
using Xunit;

namespace TolerableFog.Tests;

[Collection("Loaded plug-in")]
public class LoadTests
{
    [Fact]
    public void Load_WritesTheElevenSettingsReadsTheUsersValuesAndPatchesTheGame()
    {
        var expected = new Dictionary<string, string>
        {
            ["Strength/None"] = "0.2", ["Strength/Rainy"] = "0.2", ["Strength/Stormy"] = "0.2", ["Strength/Foggy"] = "0.2",
            ["Strength/Flooded"] = "0.2", ["Strength/Eclipsed"] = "0.2", ["Strength/DustClouds"] = "0.2",
            ["MovingFog/Strength"] = "0.5", ["Flashlight/Reflection"] = "0.1", ["SteamLeak/Strength"] = "0.4", ["SteamLeak/Size"] = "0.6",
        };
        Dictionary<string, (string Default, string Range, string Value)> cfg = ReadCfg(File.ReadAllLines(Game.CfgPath));
        foreach (KeyValuePair<string, string> setting in expected)
        {
            Assert.Equal(setting.Value, cfg[setting.Key].Default);
            Assert.Equal("From 0 to 1", cfg[setting.Key].Range);
        }

        // Both settings default to 0.2, so these values only show up if the file's contents were
        // read instead of the defaults.
        Assert.Equal(0.7f, Game.Settings.DustCloudsStrength.Value);
        Assert.Equal(1f, Game.Settings.EclipsedStrength.Value);
        Assert.Equal("1", cfg["Strength/Eclipsed"].Value);

        MethodBase[] targets =
        {
            AccessTools.Method(typeof(StartOfRound), "Update"), AccessTools.Method(typeof(TimeOfDay), "SetWeatherBasedOnVariables"),
            AccessTools.Method(typeof(PlayerControllerB), "SetSpectatedPlayerEffects"), AccessTools.Method(typeof(SteamValveHazard), "Start"),
            AccessTools.Method(typeof(SteamValveHazard), "Update"), AccessTools.Method(typeof(RoundManager), "FinishGeneratingLevel"),
        };
        // Harmony.GetPatchInfo gives null for a method with no patches, so an unpatched target
        // fails here with a null dereference, not with Contains.
        Assert.All(targets, t => Assert.Contains(Plugin.ModId, Harmony.GetPatchInfo(t)!.Owners));
    }

    /// <summary>"Section/Key" to the default, range and value lines the .cfg holds for it.</summary>
    private static Dictionary<string, (string, string, string)> ReadCfg(string[] lines)
    {
        var settings = new Dictionary<string, (string, string, string)>();
        // The default and range lines come before their key line and are kept until the next such
        // line, so a key with no comment lines of its own gets the last ones seen. For example,
        // "[Strength]", "# Default value: 0.2", "# Acceptable value range: From 0 to 1", "None =
        // 0.2" gives "Strength/None" → ("0.2", "From 0 to 1", "0.2").
        string section = "", defaultValue = "", range = "";
        foreach (string line in lines.Where(l => l.Length > 0))
        {
            if (line.StartsWith("["))
                section = line.Trim('[', ']');
            else if (line.StartsWith("# Default value: "))
                defaultValue = line.Substring("# Default value: ".Length);
            else if (line.StartsWith("# Acceptable value range: "))
                range = line.Substring("# Acceptable value range: ".Length);
            else if (!line.StartsWith("#"))
                settings[section + "/" + line.Split(" = ")[0]] = (defaultValue, range, line.Split(" = ")[1]);
        }
        return settings;
    }
}

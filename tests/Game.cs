using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using TolerableFog.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TolerableFog.Tests;

/// <summary>The plug-in, loaded once as BepInEx loads it, and the moon every test plays on.</summary>
internal static class Game
{
    internal static readonly string CfgPath;
    internal static readonly MoonScene Moon;
    /// <summary>The plug-in's log since it loaded, as "Level: message".</summary>
    internal static readonly List<string> Log = new();

    static Game()
    {
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "TolerableFog.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Paths.ConfigPath);
        CfgPath = Path.Combine(Paths.ConfigPath, Plugin.ModId + ".cfg");
        // What the user wrote before the start: one value in range, one above it.
        File.WriteAllText(CfgPath, "[Strength]\nDustClouds = 0.7\nEclipsed = 3\n");
        MoonScene.LoadPlugin();
        Plugin.Logger.LogEvent += (_, e) => Log.Add($"{e.Level}: {e.Data}");
        Moon = new MoonScene();
    }

    /// <summary>Runs frames past the plug-in's next tick; it ticks four times a second.</summary>
    internal static void Tick() => EngineLoop.Run(0.3f);

    /// <summary>The plug-in's settings; asking for them loads the plug-in first.</summary>
    internal static FogConfig Settings => Plugin.Settings;

    internal static void LandIn(string weather)
    {
        Assert.True(Moon.SetWeather(weather));
        Moon.Land();
    }

    internal static float Fog(UnityEngine.Rendering.HighDefinition.LocalVolumetricFog fog) => fog.parameters.meanFreePath;
}

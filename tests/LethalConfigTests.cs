/*
 * These tests check that every settings entry is offered as a LethalConfig slider from 0 to 1 that
 * needs no restart, and that applying a slider writes the cfg file and changes the fog at the next
 * tick.
 */
using System.IO;
using System.Linq;
using LethalConfig;
using LethalConfig.ConfigItems;
using TolerableFog.Example;
using Xunit;
using static TolerableFog.Tests.Game;

namespace TolerableFog.Tests;

[Collection("Loaded plug-in")]
public class LethalConfigTests
{
    [Fact]
    public void Sliders_NeedNoRestartAndApplyToTheCfgAndTheFog()
    {
        // Both sides are sorted by their definition text, so the comparison ignores registration
        // order.
        var settings = Settings.AllEntries.Select(e => e.Entry.Definition).OrderBy(d => d.ToString());
        FloatSliderConfigItem[] sliders = LethalConfigManager.Items.OfType<FloatSliderConfigItem>().ToArray();
        Assert.Equal(settings, sliders.Select(s => s.BaseConfigEntry.Definition).OrderBy(d => d.ToString()));
        Assert.All(sliders, s => Assert.Equal((0f, 1f, false), (s.Min, s.Max, s.RequiresRestart)));

        Settings.StormyStrength.LocalValue = 1f;
        LandIn("Stormy");
        sliders.Single(s => s.BaseConfigEntry.Definition.Key == "Stormy").Apply(0.5f);
        Tick();

        Assert.Contains("Stormy = 0.5", File.ReadAllText(CfgPath));
        // The applied 0.5 divides the indoor fog's vanilla value, just as a strength set in code
        // would.
        Assert.Equal(MoonScene.IndoorVanilla / 0.5f, Fog(Moon.IndoorFog));
    }
}

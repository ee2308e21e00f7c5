/*
 * Tests how fog strength follows WeatherRegistry weathers. Stacked weathers multiply their
 * settings, None entries are handled apart, and a modded weather gets its own entry in a "Strength
 * (Modded)" section. The tests set settings through LocalValue or Config, land on a moon with a
 * weather and tick. StrengthWith sets the current effect list and then refreshes FogController, so
 * CurrentStrength is read after that list is applied.
 */
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using TolerableFog.Example;
using WeatherRegistry;
using WeatherRegistry.Enums;
using Xunit;
using static TolerableFog.Tests.Game;

namespace TolerableFog.Tests;

[Collection("Loaded plug-in")]
public class WeatherRegistryTests
{
    [Fact]
    public void StackedWeathers_MultiplyTheirStrengths()
    {
        Settings.RainyStrength.LocalValue = 0.5f;
        Settings.FoggyStrength.LocalValue = 0.4f;
        Log.Clear();
        // 0.5 × 0.4 = 0.2, so the indoor fog is the vanilla value divided by 0.2 (compared to 3
        // decimals), and the log shows strength=0.2.
        LandIn("Rainy+Foggy");

        Assert.Equal(MoonScene.IndoorVanilla / 0.2f, Fog(Moon.IndoorFog), 3);
        Assert.Contains(Log, l => l.StartsWith("Debug: Refresh | weather=Rainy+Foggy strength=0.2 "));
    }

    [Fact]
    public void StackedWeathers_SkipANoneButFallBackToTheGamesWeather()
    {
        Settings.NoneStrength.LocalValue = 0.25f;
        Settings.RainyStrength.LocalValue = 0.5f;
        Settings.FoggyStrength.LocalValue = 1f;
        LandIn("Foggy");

        // The None is skipped and Rainy alone gives 0.5. A lone None gives NoneStrength, 0.25. Two
        // Nones or no effects give 1, which is the Foggy strength of the weather landed in.
        Assert.Equal(0.5f, StrengthWith(LevelWeatherType.None, LevelWeatherType.Rainy));
        Assert.Equal(0.25f, StrengthWith(LevelWeatherType.None));
        Assert.Equal(1f, StrengthWith(LevelWeatherType.None, LevelWeatherType.None));
        Assert.Equal(1f, StrengthWith());
    }

    [Fact]
    public void ModdedWeather_GetsASettingThatScalesTheFogWhileItIsCurrent()
    {
        Settings.NoneStrength.LocalValue = 0.25f;
        MoonScene.RegisterModdedWeather();
        Tick();
        Assert.Contains("[Strength (Modded)]", File.ReadAllText(CfgPath));
        Assert.Contains($"{MoonScene.ModdedWeather} = ", File.ReadAllText(CfgPath));

        // Binding the same section and key returns the entry the plug-in already created, so the
        // default 0f is ignored and setting Value changes the plug-in's setting.
        ConfigEntry<float> setting = Plugin.Instance.Config.Bind(new ConfigDefinition("Strength (Modded)", MoonScene.ModdedWeather), 0f);
        setting.Value = 0.5f;
        Log.Clear();
        LandIn(MoonScene.ModdedWeather);
        Tick();
        Assert.Equal(MoonScene.IndoorVanilla / 0.5f, Fog(Moon.IndoorFog));
        Assert.Contains(Log, l => l.StartsWith($"Debug: Refresh | weather={MoonScene.ModdedWeather} strength=0.5 "));

        setting.Value = 1f;
        Tick();
        // At strength 1 the fog goes back to vanilla after a Tick, with no new landing.
        Assert.Equal(MoonScene.IndoorVanilla, Fog(Moon.IndoorFog));

        // A modded weather the host sent no strength for, or that WeatherRegistry can't name, uses [Strength] None.
        WeatherManager.Weathers.Add(new Weather("Meteor Shower", (LevelWeatherType)7, WeatherType.Modded));
        // Type 7 is registered but has no strength, and type 9 is not registered at all. Both fall
        // back to NoneStrength, 0.25.
        Assert.Equal(0.25f, StrengthWith((LevelWeatherType)7));
        Assert.Equal(0.25f, StrengthWith((LevelWeatherType)9));
    }

    private static float StrengthWith(params LevelWeatherType[] effects)
    {
        WeatherManager.CurrentEffectTypes = new List<LevelWeatherType>(effects);
        FogController.Refresh();
        return FogController.CurrentStrength;
    }
}

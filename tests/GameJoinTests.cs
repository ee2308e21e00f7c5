/*
 * These tests play the stubbed game against the loaded plug-in. Each one sets plug-in strengths,
 * lands on the shared Moon in a weather, runs frames past the next tick and then checks fog mean
 * free paths, dimmers or log lines. Every test shares one Moon and one settings object, so values
 * carry over between tests. That is why each test first sets the strengths it depends on. Most
 * expectations are the vanilla value divided by the strength: with strength 0.5, a vanilla value
 * of 20 becomes 40.
 */
using Rumi.FixCameraResolutions.Fogs;
using TolerableFog.Example;
using UnityEngine.Rendering.HighDefinition;
using Xunit;
using static TolerableFog.Tests.Game;

namespace TolerableFog.Tests;

/// <summary>The game's events reaching the plug-in through its Harmony patches.</summary>
[Collection("Loaded plug-in")]
public class GameJoinTests
{
    [Fact]
    public void WeatherFogStrength_LandingScalesTheFogsAndFollowsTheGamesLaterWrites()
    {
        Settings.FoggyStrength.LocalValue = 0.5f;
        Log.Clear();
        LandIn("Foggy");
        Tick();

        // The game wrote 20 for the Foggy weather, and dividing by strength 0.5 gives 40. The log
        // line shows both the value the game wrote and the scaled result.
        Assert.Contains("Debug: Foggy weather (game set it): 20 -> 40", Log);
        Assert.Equal(40f, Fog(Moon.FoggyFog));
        Assert.Equal(MoonScene.GlobalVanilla / 0.5f, Moon.GlobalFog.meanFreePath.value);
        Assert.Equal(MoonScene.IndoorVanilla / 0.5f, Fog(Moon.IndoorFog));
        Assert.Equal(MoonScene.SceneVanilla / 0.5f, Fog(Moon.SceneFog));

        // These stand for later writes by the game. At the next tick each new value is divided
        // once (30 becomes 60 and 35 becomes 70), not the value that was already scaled.
        Moon.FoggyFog.parameters.meanFreePath = 30f;
        Moon.SceneFog.parameters.meanFreePath = 35f;
        Tick();
        Assert.Equal(60f, Fog(Moon.FoggyFog));
        Assert.Equal(70f, Fog(Moon.SceneFog));

        // A strength of zero means no fog, so the mean free path becomes 1e6, as the
        // ScaleByStrength cases below also show.
        Settings.FoggyStrength.LocalValue = 0f;
        Tick();
        Assert.Equal(1e6f, Fog(Moon.FoggyFog));
    }

    [Fact]
    public void DriftingFog_FollowsTheMovingFogStrengthNotTheWeathers()
    {
        Settings.FoggyStrength.LocalValue = 0.25f;
        Settings.MovingFogStrength.LocalValue = 0.5f;
        LandIn("Foggy");

        // The drifting fog follows MovingFogStrength (0.5), while the scene fog on the same moon
        // follows the Foggy strength (0.25).
        Assert.Equal(MoonScene.MovingVanilla / 0.5f, Fog(Moon.MovingFog));
        Assert.Equal(MoonScene.SceneVanilla / 0.25f, Fog(Moon.SceneFog));
    }

    [Fact]
    public void AudioZoneFog_IsTheZonesAmountDividedByTheStrength()
    {
        Settings.FoggyStrength.LocalValue = 0.5f;
        LandIn("Foggy");
        // The zone's fog is reset first, so the assertion can only pass on the value written by
        // SetSpectatedPlayerEffects. The zone's enabled amount is expected, divided by 0.5.
        Moon.Zone.localFog!.parameters.meanFreePath = 200f;

        Moon.Player.SetSpectatedPlayerEffects();

        Assert.Equal(Moon.Zone.fogEnabledAmount / 0.5f, Fog(Moon.Zone.localFog));
    }

    [Fact]
    public void FlashlightReflection_ScalesTheLightsFirstDimmerWithoutCompounding()
    {
        Settings.FlashlightReflection.LocalValue = 0.5f;
        FogController.Refresh();
        // Refreshing twice must still give half the vanilla dimmer, not a quarter, so the scaling
        // always starts from the light's first dimmer.
        FogController.Refresh();

        Assert.Equal(MoonScene.HelmetDimmer * 0.5f, Moon.HelmetLight.volumetricDimmer);
        Assert.Equal(MoonScene.FlashlightDimmer * 0.5f, Moon.FlashlightBulb.volumetricDimmer);
    }

    [Fact]
    public void SteamLeak_ScalesTheValvesFogAndShrinksItsAnimationUnlessSizeIsOne()
    {
        Settings.SteamLeakStrength.LocalValue = 0.5f;
        Settings.SteamLeakSize.LocalValue = 0.5f;
        Tick();
        Assert.Equal(MoonScene.SteamVanilla / 0.5f, Fog(Moon.SteamFog));
        // The animation time is compared to five decimal places, because it is a float product of
        // currentFogSize and 0.5.
        Assert.Equal(Moon.Valve.currentFogSize * 0.5f, Moon.SteamAnimator.GetFloat("time"), 5);

        // The game's own animation wrote the fog: that value is scaled once.
        Moon.SteamFog.parameters.meanFreePath = 10f;
        // At size 1 the animation time must equal the valve's own fog size unchanged.
        Settings.SteamLeakSize.LocalValue = 1f;
        Tick();
        Assert.Equal(20f, Fog(Moon.SteamFog));
        Assert.Equal(Moon.Valve.currentFogSize, Moon.SteamAnimator.GetFloat("time"));
    }

    [Fact]
    public void LiveChange_ASettingsValueChangesTheFogsAtTheNextTick()
    {
        Settings.RainyStrength.LocalValue = 0.5f;
        LandIn("Rainy");

        // This sets the config entry itself rather than LocalValue. The next tick must then use
        // 0.25 for both the indoor fog and the global fog.
        Settings.RainyStrength.Entry.Value = 0.25f;
        Tick();

        Assert.Equal(MoonScene.IndoorVanilla / 0.25f, Fog(Moon.IndoorFog));
        Assert.Equal(MoonScene.GlobalVanilla / 0.25f, Moon.GlobalFog.meanFreePath.value);
    }

    [Fact]
    public void FixCameraResolutions_ItsFogOptionNoLongerSwitchesFogOff()
    {
        // The test depends on the fog mode already being Disable before the mod's two updates run.
        Assert.Equal(FogMode.Disable, FCRHDRPPatches.fogMode);
        FCRHDRPPatches.UpdateVolume(Moon.GlobalVolume);
        FCRHDRPPatches.UpdateAllHDCameraData();

        Assert.True(Moon.GlobalFog.active);
        Assert.False(Overridden(Moon.MainCamera));
        Assert.True(Moon.MainCamera.renderingPathCustomFrameSettings.IsEnabled(FrameSettingsField.Volumetrics));
        Assert.True(Overridden(Moon.MapCamera));
        // The map camera keeps its override with volumetrics off, while the main camera ends up
        // with neither the override nor volumetrics switched off.
        Assert.False(Moon.MapCamera.renderingPathCustomFrameSettings.IsEnabled(FrameSettingsField.Volumetrics));

        // Volumetrics are forced off on the main camera by hand. The warning must then count
        // exactly one camera, so the map camera's own switched-off volumetrics are not reported.
        Moon.MainCamera.renderingPathCustomFrameSettingsOverrideMask.mask[(uint)FrameSettingsField.Volumetrics] = true;
        Moon.MainCamera.renderingPathCustomFrameSettings.SetEnabled(FrameSettingsField.Volumetrics, false);
        Log.Clear();
        FixCameraResolutionsCompat.VerifyVolumetrics();
        FCRHDRPPatches.UpdateHDCameraData(Moon.MainCamera);
        Assert.Contains(Log, l => l.StartsWith("Warning: Volumetric fog check: volumetric fog is switched OFF on 1 camera(s): 'MainCamera'"));
    }

    [Fact]
    public void LevelLoad_DumpsTheScenesFogsToTheDebugLog()
    {
        Log.Clear();
        LandIn("Foggy");

        // Assert.Single requires exactly one dump line for a single landing.
        string dump = Assert.Single(Log, l => l.StartsWith("Debug: Fog object dump:"));
        Assert.Contains("LocalVolumetricFog 'TimeOfDay/FoggyWeather' scene='Level1Experimentation'", dump);
        Assert.Contains("LocalVolumetricFog 'SteamValve/SteamFogAnimator/SteamFog'", dump);
        Assert.Contains("'Sky and Fog Global Volume' scene='Level1Experimentation' active=True [Volume]", dump);
    }

    /// <summary>
    /// In these cases 0.5 / 0.9 ≈ 0.56 is raised to 1, and 20 / 0.00005 = 400000 still counts as no
    /// strength, giving 1e6.
    /// </summary>
    [Theory]
    [InlineData(0.5f, 1f, 0.5f)] // strength 1 keeps the vanilla value, even below 1
    [InlineData(20f, 0.00005f, 1e6f)] // no strength: no fog
    [InlineData(0.5f, 0.9f, 1f)] // never below 1
    public void ScaleByStrength_EdgeRules(float vanilla, float strength, float expected)
        => Assert.Equal(expected, FogController.ScaleByStrength(vanilla, strength));

    /// <summary>
    /// This reads the camera's override bit for the Volumetrics frame setting.
    /// </summary>
    private static bool Overridden(HDAdditionalCameraData camera)
        => camera.renderingPathCustomFrameSettingsOverrideMask.mask[(uint)FrameSettingsField.Volumetrics];
}

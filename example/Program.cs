/*
 * Drives the plug-in through one landing from the command line, printing each fog's vanilla and
 * current mean free path, then again with the first named weather's LethalConfig slider at 1,
 * before restoring the slider. An unknown weather name exits with 1; every other path exits with
 * 0.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using LethalConfig;
using LethalConfig.ConfigItems;
using TolerableFog;
using TolerableFog.Example;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

// The start: `dotnet run --project example -- <weather>`, where <weather> is a vanilla weather's name,
// the modded "Blizzard", or several joined by '+'. The settings are BepInEx/config/<ModId>.cfg.
string weather = args.Length > 0 ? args[0] : "Foggy";
// Set before the plug-in loads, as a BaseUnityPlugin opens its .cfg under Paths.ConfigPath when it
// is constructed.
Paths.ConfigPath = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");

MoonScene.LoadPlugin();
var moon = new MoonScene();
// Must come before SetWeather, which finds Blizzard only once it is registered.
MoonScene.RegisterModdedWeather();
if (!moon.SetWeather(weather))
{
    Console.Error.WriteLine($"Unknown weather '{weather}'. Use None, DustClouds, Rainy, Stormy, Foggy, Flooded, Eclipsed or {MoonScene.ModdedWeather}, or several joined by '+'.");
    return 1;
}
moon.Land();
EngineLoop.Run(5f);
Print($"{weather}, 5 s after landing");

// LethalConfig's menu: the user moves the current weather's slider to 1 and presses Apply, looks, and
// puts it back.
string key = weather.Split('+')[0];
// The section must equal Strength exactly, so a modded weather's entry in Strength (Modded) never
// matches and the program stops below; the key ignores case, and for Foggy+Rainy it is Foggy.
FloatSliderConfigItem? slider = LethalConfigManager.Items.OfType<FloatSliderConfigItem>()
    .FirstOrDefault(i => i.BaseConfigEntry.Definition.Section == "Strength" && i.BaseConfigEntry.Definition.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
if (slider == null)
{
    Console.WriteLine($"\nLethalConfig has no slider for {key}: its setting is [Strength (Modded)] in the .cfg.");
    return 0;
}
// Kept so the slider can be put back afterwards.
float before = (float)slider.BaseConfigEntry.BoxedValue!;
slider.Apply(1f);
EngineLoop.Run(0.5f);
Print($"after LethalConfig's slider [Strength] {slider.BaseConfigEntry.Definition.Key} was applied at 1 (it was {before})");
slider.Apply(before);
Console.WriteLine($"\nThe slider is back at {before}. Settings: {Path.Combine(Paths.ConfigPath, Plugin.ModId + ".cfg")}");
return 0;

void Print(string title)
{
    Console.WriteLine($"\n== Fogs: {title} ==");
    Console.WriteLine($"{"fog",-26}{"vanilla",10}{"now",12}");
    // Vanilla here is the weather variable, not the 200 the fog object starts with.
    Row("Foggy weather fog", MoonScene.FoggyVariable, moon.FoggyFog);
    Row("Indoor fog", MoonScene.IndoorVanilla, moon.IndoorFog);
    // A volume Fog, not a LocalVolumetricFog, so it is printed apart from Row, with its active
    // flag.
    Console.WriteLine($"{"Global volume Fog",-26}{MoonScene.GlobalVanilla,10:0.##}{moon.GlobalFog.meanFreePath.value,12:0.##}  (active={moon.GlobalFog.active})");
    Row("Scene fog", MoonScene.SceneVanilla, moon.SceneFog);
    Row("Moving fog", MoonScene.MovingVanilla, moon.MovingFog);
    // Vanilla is the zone's own fogEnabledAmount rather than a MoonScene constant.
    Row("Audio-zone fog", moon.Zone.fogEnabledAmount, moon.Zone.localFog!);
    Row("Steam valve fog", MoonScene.SteamVanilla, moon.SteamFog);
    Console.WriteLine($"Volumetric dimmers: helmet light {MoonScene.HelmetDimmer} -> {moon.HelmetLight.volumetricDimmer:0.###}, flashlight {MoonScene.FlashlightDimmer} -> {moon.FlashlightBulb.volumetricDimmer:0.###}");
    Console.WriteLine($"Steam animator time: {moon.SteamAnimator.GetFloat("time"):0.###} (valve fog size {moon.Valve.currentFogSize:0.###})");
    Console.WriteLine($"Camera volumetrics: MainCamera {Volumetrics(moon.MainCamera)}, MapCamera {Volumetrics(moon.MapCamera)}");
}

// Numbers print with at most two decimals, so 45 shows as 45 and 2.5 as 2.5.
void Row(string name, float vanilla, LocalVolumetricFog fog)
    => Console.WriteLine($"{name,-26}{vanilla,10:0.##}{fog.parameters.meanFreePath,12:0.##}");

// Reports forced on or off only when the override mask holds the Volumetrics bit; otherwise the
// camera keeps the default, printed as on.
static string Volumetrics(HDAdditionalCameraData camera)
    => camera.renderingPathCustomFrameSettingsOverrideMask.mask[(uint)FrameSettingsField.Volumetrics]
        ? (camera.renderingPathCustomFrameSettings.IsEnabled(FrameSettingsField.Volumetrics) ? "forced on" : "forced off")
        : "default (on)";

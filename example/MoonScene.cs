using System;
using System.Collections.Generic;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using HarmonyLib;
using Rumi.FixCameraResolutions.Fogs;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using WeatherRegistry;
using WeatherRegistry.Enums;

namespace TolerableFog.Example;

/// <summary>
/// The loader's and the game's part: loads the plug-in as BepInEx does, and builds one moon holding
/// each kind of fog the plug-in handles, with the game's own (vanilla) values.
/// </summary>
public sealed class MoonScene
{
    public const float FoggyVariable = 20f, IndoorVanilla = 45f, GlobalVanilla = 400f, SceneVanilla = 30f,
        MovingVanilla = 25f, SteamVanilla = 8f, HelmetDimmer = 1f, FlashlightDimmer = 0.8f;
    public const string ModdedWeather = "Blizzard";

    public readonly TimeOfDay TimeOfDay;
    public readonly RoundManager RoundManager;
    public readonly PlayerControllerB Player;
    public readonly AudioReverbTrigger Zone;
    public readonly SteamValveHazard Valve;
    public readonly Animator SteamAnimator;
    public readonly Volume GlobalVolume;
    public readonly Fog GlobalFog;
    public readonly LocalVolumetricFog FoggyFog, IndoorFog, SceneFog, MovingFog, SteamFog;
    public readonly HDAdditionalLightData HelmetLight, FlashlightBulb;
    public readonly HDAdditionalCameraData MainCamera, MapCamera;

    /// <summary>
    /// The loader's part: the installed mods the plug-in looks for, with Fix Camera Resolutions' fog
    /// switched off by its user, then the plug-in added as BepInEx adds it.
    /// </summary>
    public static void LoadPlugin()
    {
        foreach (string guid in new[] { "com.sigurd.csync", "ainavt.lc.lethalconfig", "mrov.WeatherRegistry", "Rumi.FixCameraResolutions" })
            Chainloader.PluginInfos[guid] = new BepInEx.PluginInfo();
        FCRHDRPPatches.fogMode = FogMode.Disable;
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    /// <summary>WeatherRegistry's part: a weather mod registers its weather after the plug-ins loaded.</summary>
    public static void RegisterModdedWeather()
    {
        if (WeatherManager.Weathers.Find(w => w.Name == ModdedWeather) == null)
            WeatherManager.Weathers.Add(new Weather(ModdedWeather, (LevelWeatherType)6, WeatherType.Modded));
    }

    public MoonScene()
    {
        SceneManager.LoadScene("Level1Experimentation");
        StartOfRound round = Add<StartOfRound>("StartOfRound");
        TimeOfDay = Add<TimeOfDay>("TimeOfDay");
        FoggyFog = AddFog("FoggyWeather", 200f, TimeOfDay.transform);
        TimeOfDay.foggyWeather = FoggyFog;
        TimeOfDay.currentWeatherVariable = FoggyVariable;
        RoundManager = Add<RoundManager>("RoundManager");
        IndoorFog = AddFog("IndoorFog", IndoorVanilla);
        RoundManager.indoorFog = IndoorFog;

        GlobalVolume = Add<Volume>("Sky and Fog Global Volume");
        GlobalVolume.sharedProfile = new VolumeProfile();
        GlobalFog = GlobalVolume.sharedProfile.Add<Fog>();
        GlobalFog.meanFreePath = new MinFloatParameter(GlobalVanilla, 1f, overrideState: true);
        FCRHDRPPatches.UpdateVolume(GlobalVolume);

        SceneFog = AddFog("ValleyFog", SceneVanilla);
        MovingFog = AddFog("DriftingFog", MovingVanilla);
        MovingFog.parameters.volumeMask = new Texture { name = "NoiseMask" };
        MovingFog.parameters.textureScrollingSpeed = new Vector3(0.2f, 0f, 0.1f);

        Zone = Add<AudioReverbTrigger>("CaveZone");
        Zone.toggleLocalFog = true;
        Zone.localFog = AddFog("CaveZoneFog", 200f, Zone.transform);

        Valve = Add<SteamValveHazard>("SteamValve");
        SteamAnimator = Add<Animator>("SteamFogAnimator", Valve.transform);
        SteamFog = AddFog("SteamFog", SteamVanilla, SteamAnimator.transform);
        Valve.fogAnimator = SteamAnimator;
        Valve.valveHasBurst = true;

        Player = Add<PlayerControllerB>("Player");
        Player.spectatedPlayerScript = Player;
        Player.currentAudioTrigger = Zone;
        HelmetLight = AddLight("HelmetLight", HelmetDimmer, Player.transform);
        Player.allHelmetLights = new[] { HelmetLight.GetComponent<Light>()! };
        round.localPlayerController = Player;
        round.allPlayerScripts = new[] { Player };
        FlashlightItem flashlight = Add<FlashlightItem>("FlashlightItem");
        FlashlightBulb = AddLight("FlashlightBulb", FlashlightDimmer, flashlight.transform);
        flashlight.flashlightBulb = FlashlightBulb.GetComponent<Light>();

        MainCamera = AddCamera("MainCamera");
        MapCamera = AddCamera("MapCamera");
    }

    /// <summary>
    /// Sets the weather named by a vanilla weather's or a modded weather's name, or several joined by
    /// '+', which WeatherRegistry then reports as stacked. False when a name is unknown.
    /// </summary>
    public bool SetWeather(string names)
    {
        var types = new List<LevelWeatherType>();
        foreach (string name in names.Split('+'))
        {
            Weather? modded = WeatherManager.Weathers.Find(w => w.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (modded != null)
                types.Add(modded.VanillaWeatherType);
            else if (Enum.TryParse(name, true, out LevelWeatherType type) && Enum.IsDefined(typeof(LevelWeatherType), type))
                types.Add(type);
            else
                return false;
        }
        // The game's own weather is the Foggy one when it is among them: only then does it write the fog.
        TimeOfDay.currentLevelWeather = types.Contains(LevelWeatherType.Foggy) ? LevelWeatherType.Foggy : types[0];
        WeatherManager.CurrentEffectTypes = types;
        return true;
    }

    /// <summary>
    /// The game's landing, at least a frame after the weather was set: the level is generated, then
    /// the player walks into the cave zone.
    /// </summary>
    public void Land()
    {
        EngineLoop.RunFrame();
        AccessTools.Method(typeof(RoundManager), "FinishGeneratingLevel").Invoke(RoundManager, null);
        Player.SetSpectatedPlayerEffects();
    }

    private static T Add<T>(string name, Transform? parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        return go.AddComponent<T>();
    }

    private static LocalVolumetricFog AddFog(string name, float meanFreePath, Transform? parent = null)
    {
        LocalVolumetricFog fog = Add<LocalVolumetricFog>(name, parent);
        fog.parameters.meanFreePath = meanFreePath;
        return fog;
    }

    private static HDAdditionalLightData AddLight(string name, float dimmer, Transform parent)
    {
        Light light = Add<Light>(name, parent);
        HDAdditionalLightData data = light.gameObject.AddComponent<HDAdditionalLightData>();
        data.volumetricDimmer = dimmer;
        return data;
    }

    /// <summary>Fix Camera Resolutions runs its camera update from each HD camera's Awake.</summary>
    private static HDAdditionalCameraData AddCamera(string name)
    {
        HDAdditionalCameraData data = Add<Camera>(name).gameObject.AddComponent<HDAdditionalCameraData>();
        FCRHDRPPatches.UpdateHDCameraData(data);
        return data;
    }
}

using BepInEx;
using BepInEx.Logging;
using CSync.Extensions;
using CSync.Lib;
using HarmonyLib;

namespace TolerableFog;

/// <summary>
/// Metadata read by BepInEx; ModId also names the Harmony instance and is the sync ID passed to
/// FogConfig's base.
/// </summary>
[BepInPlugin(ModId, ModName, Version)]
[BepInDependency("com.sigurd.csync", "5.0.1")]
// Optional: configure the fog values in LethalConfig's UI instead of the config file.
[BepInDependency("ainavt.lc.lethalconfig", BepInDependency.DependencyFlags.SoftDependency)]
// Optional: Fix Camera Resolutions' fog option is neutralised (its HDRP volumetric-fog toggle would
// otherwise override what we set).
[BepInDependency("Rumi.FixCameraResolutions", BepInDependency.DependencyFlags.SoftDependency)]
public class Plugin : BaseUnityPlugin
{
    public const string ModId = "galvaNo.TolerableFog";
    public const string ModName = "TolerableFog";
    public const string Version = "1.0.3";

    public static Plugin Instance { get; private set; } = null!;

    internal static new ManualLogSource Logger { get; private set; } = null!;
    internal static Harmony? Harmony { get; set; }
    internal static FogConfig Settings { get; private set; } = null!;

    private void Awake()
    {
        Logger = base.Logger;
        Instance = this;

        // Settings is created first because the change handlers at the end of Awake subscribe to
        // its entries.
        Settings = new FogConfig(Config);

        ModdedWeatherStrengths.Init(Config);

        Patch();

        // Runs after Patch() because EnsurePatched returns early while Plugin.Harmony is null. The
        // reason is StartupReason so the late-patch warning stays quiet.
        FixCameraResolutionsCompat.EnsurePatched(FixCameraResolutionsCompat.StartupReason);

        RegisterLethalConfig();

        // Any change of a fog setting or of the modded per-moon strengths triggers a fog refresh.
        foreach (SyncedEntry<float> entry in Settings.AllEntries)
            entry.Changed += (_, _) => FogController.RefreshIfSettingsChanged();
        // The string entry is not in AllEntries, so it needs its own handler to trigger a refresh.
        Settings.ModdedWeatherStrengths.Changed += (_, _) =>
        {
            Logger.LogInfo($"Modded weather strengths changed: '{Settings.ModdedWeatherStrengths.Value}'");
            FogController.RefreshIfSettingsChanged();
        };

        Logger.LogInfo($"{ModId} v{Version} has loaded!");
    }

    private void RegisterLethalConfig()
    {
        if (!LethalConfigCompat.IsLoaded)
            return;

        try
        {
            LethalConfigCompat.Register(Config);
            Logger.LogDebug("Registered with LethalConfig.");
        }
        catch (System.Exception ex)
        {
            // A soft dependency must never break the mod.
            Logger.LogWarning($"LethalConfig integration failed, falling back to its auto-generated entries: {ex.Message}");
        }
    }

    internal static void Patch()
    {
        // ??= reuses one instance across Unpatch/Patch cycles, so UnpatchSelf removes every patch
        // made under ModId.
        Harmony ??= new Harmony(ModId);

        Logger.LogDebug("Patching...");

        Harmony.PatchAll();

        Logger.LogDebug("Finished patching!");
    }

    internal static void Unpatch()
    {
        Logger.LogDebug("Unpatching...");

        Harmony?.UnpatchSelf();

        Logger.LogDebug("Finished unpatching!");
    }
}

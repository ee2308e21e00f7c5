using BepInEx.Configuration;
using CSync.Extensions;
using CSync.Lib;

namespace TolerableFog;

/// <summary>
/// The bound fog settings. A <see cref="SyncedConfig2{T}"/> so the values are kept identical on
/// every client (the host is authoritative).
/// </summary>
public class FogConfig : SyncedConfig2<FogConfig>
{
    // Allowed range for the per-weather strengths.
    internal const float StrengthMin = 0f;
    /// <summary>
    /// The ranges are passed to Bind as AcceptableValueRange, so out-of-range values are clamped
    /// into them.
    /// </summary>
    internal const float StrengthMax = 1f;

    // Allowed range for the drifting-fog strength, the flashlight beam reflection, and the steam fog
    // settings.
    internal const float MovingStrengthMin = 0f;
    internal const float MovingStrengthMax = 1f;
    internal const float ReflectionMin = 0f;
    internal const float ReflectionMax = 1f;
    internal const float SteamStrengthMin = 0f;
    internal const float SteamStrengthMax = 1f;
    internal const float SteamSizeMin = 0f;
    internal const float SteamSizeMax = 1f;

    /// <summary>
    /// Section and key locate each value in the .cfg file. Renaming one makes existing user values
    /// stop loading, and the default is used instead.
    /// </summary>
    internal static readonly ConfigDefinition MovingStrengthDefinition = new("MovingFog", "Strength");
    internal static readonly ConfigDefinition ReflectionDefinition = new("Flashlight", "Reflection");
    internal static readonly ConfigDefinition SteamStrengthDefinition = new("SteamLeak", "Strength");
    internal static readonly ConfigDefinition SteamSizeDefinition = new("SteamLeak", "Size");

    // Internal synced backing of the per-moon modded strengths, bound to a throwaway config file.
    internal static readonly ConfigDefinition ModdedStrengthsDefinition = new("Internal", "ModdedWeatherStrengths");

    /// <summary>
    /// StrengthFor maps weathers to these settings. Any weather without its own setting falls back
    /// to NoneStrength.
    /// </summary>
    internal static readonly ConfigDefinition NoneStrengthDefinition = new("Strength", "None");
    internal static readonly ConfigDefinition RainyStrengthDefinition = new("Strength", "Rainy");
    internal static readonly ConfigDefinition StormyStrengthDefinition = new("Strength", "Stormy");
    internal static readonly ConfigDefinition FoggyStrengthDefinition = new("Strength", "Foggy");
    internal static readonly ConfigDefinition FloodedStrengthDefinition = new("Strength", "Flooded");
    internal static readonly ConfigDefinition EclipsedStrengthDefinition = new("Strength", "Eclipsed");
    internal static readonly ConfigDefinition DustCloudsStrengthDefinition = new("Strength", "DustClouds");

    // The per-weather settings, in the same order as those definitions.
    internal static readonly ConfigDefinition[] WeatherStrengthDefinitions =
    {
        NoneStrengthDefinition, RainyStrengthDefinition, StormyStrengthDefinition, FoggyStrengthDefinition,
        FloodedStrengthDefinition, EclipsedStrengthDefinition, DustCloudsStrengthDefinition,
    };

    /// <summary>Fog density on clear days (weather None). 1 = vanilla, 0 = no fog.</summary>
    [field: SyncedEntryField]
    public SyncedEntry<float> NoneStrength { get; private set; }
    /// <summary>Fog density while it is Rainy.</summary>
    [field: SyncedEntryField]
    public SyncedEntry<float> RainyStrength { get; private set; }
    /// <summary>Fog density while it is Stormy.</summary>
    [field: SyncedEntryField]
    public SyncedEntry<float> StormyStrength { get; private set; }
    /// <summary>Fog density while it is Foggy.</summary>
    [field: SyncedEntryField]
    public SyncedEntry<float> FoggyStrength { get; private set; }
    /// <summary>Fog density while it is Flooded.</summary>
    [field: SyncedEntryField]
    public SyncedEntry<float> FloodedStrength { get; private set; }
    /// <summary>Fog density while it is Eclipsed.</summary>
    [field: SyncedEntryField]
    public SyncedEntry<float> EclipsedStrength { get; private set; }
    /// <summary>Fog density while there are DustClouds.</summary>
    [field: SyncedEntryField]
    public SyncedEntry<float> DustCloudsStrength { get; private set; }
    /// <summary>How strong the drifting fog is on a moon (e.g. the dust storms), in every weather. 1 = the game's values, 0 = no moving fog.</summary>
    [field: SyncedEntryField]
    public SyncedEntry<float> MovingFogStrength { get; private set; }
    /// <summary>How strongly the flashlight and helmet-light beams glow in fog. 1 = the game's look, 0 = invisible beams.</summary>
    [field: SyncedEntryField]
    public SyncedEntry<float> FlashlightReflection { get; private set; }
    /// <summary>How dense the fog from burst steam valves is. 1 = the game's values, 0 = no steam fog.</summary>
    [field: SyncedEntryField]
    public SyncedEntry<float> SteamLeakStrength { get; private set; }
    /// <summary>How large burst steam fog can grow. 1 = full size (the game's), 0 = it never grows.</summary>
    [field: SyncedEntryField]
    public SyncedEntry<float> SteamLeakSize { get; private set; }

    // Internal: per-moon strengths delivered from the host.
    [field: SyncedEntryField]
    public SyncedEntry<string> ModdedWeatherStrengths { get; private set; }

    /// <summary>
    /// The ID under which CSync identifies this config; host and clients have to use the same one.
    /// </summary>
    public FogConfig(ConfigFile cfg) : base(Plugin.ModId)
    {
        NoneStrength = Bind(cfg, NoneStrengthDefinition, 0.2f, "Fog density on clear days (weather None). 1 = vanilla, 0 = no fog, above 1 = denser.", StrengthMin, StrengthMax);
        RainyStrength = Bind(cfg, RainyStrengthDefinition, 0.2f, "Fog density while it is Rainy. 1 = vanilla, 0 = no fog, above 1 = denser.", StrengthMin, StrengthMax);
        StormyStrength = Bind(cfg, StormyStrengthDefinition, 0.2f, "Fog density while it is Stormy. 1 = vanilla, 0 = no fog, above 1 = denser.", StrengthMin, StrengthMax);
        FoggyStrength = Bind(cfg, FoggyStrengthDefinition, 0.2f, "Fog density while it is Foggy. 1 = vanilla, 0 = no fog, above 1 = denser.", StrengthMin, StrengthMax);
        FloodedStrength = Bind(cfg, FloodedStrengthDefinition, 0.2f, "Fog density while it is Flooded. 1 = vanilla, 0 = no fog, above 1 = denser.", StrengthMin, StrengthMax);
        EclipsedStrength = Bind(cfg, EclipsedStrengthDefinition, 0.2f, "Fog density while it is Eclipsed. 1 = vanilla, 0 = no fog, above 1 = denser.", StrengthMin, StrengthMax);
        DustCloudsStrength = Bind(cfg, DustCloudsStrengthDefinition, 0.2f, "Fog density while there are DustClouds. 1 = vanilla, 0 = no fog, above 1 = denser.", StrengthMin, StrengthMax);

        MovingFogStrength = Bind(cfg, MovingStrengthDefinition, 0.5f, "Strength of the drifting fog that moves around a moon (e.g. dust storms), in every weather. Independent of the weather strengths. 1 = vanilla, 0 = removed, above 1 = denser.", MovingStrengthMin, MovingStrengthMax);
        FlashlightReflection = Bind(cfg, ReflectionDefinition, 0.1f, "How strongly flashlight and helmet-light beams glow in fog. 1 = vanilla, 0 = invisible beams.", ReflectionMin, ReflectionMax);
        SteamLeakStrength = Bind(cfg, SteamStrengthDefinition, 0.4f, "How dense the fog from burst steam valves is. 1 = vanilla, 0 = no steam fog.", SteamStrengthMin, SteamStrengthMax);
        SteamLeakSize = Bind(cfg, SteamSizeDefinition, 0.6f, "How large burst steam fog can grow. 1 = vanilla (full size), 0 = it never grows.", SteamSizeMin, SteamSizeMax);

        // Bound to a separate in-memory config so it never shows up in the user's .cfg file but is
        // still synced from the host.
        ModdedWeatherStrengths = CreateInMemoryConfig().BindSyncedEntry(ModdedStrengthsDefinition, "", new ConfigDescription("Managed automatically from the [Strength (Modded)] settings."));

        // Registered last, so every [SyncedEntryField] property above is already assigned.
        ConfigManager.Register(this);
    }

    /// <summary>The synced <c>[Strength]</c> setting to apply for a weather.</summary>
    public SyncedEntry<float> StrengthFor(LevelWeatherType weather) => weather switch
    {
        LevelWeatherType.Rainy => RainyStrength,
        LevelWeatherType.Stormy => StormyStrength,
        LevelWeatherType.Foggy => FoggyStrength,
        LevelWeatherType.Flooded => FloodedStrength,
        LevelWeatherType.Eclipsed => EclipsedStrength,
        LevelWeatherType.DustClouds => DustCloudsStrength,
        _ => NoneStrength,
    };

    /// <summary>Every bound fog setting, so changes on any of them can drive a rebuild.</summary>
    internal System.Collections.Generic.IEnumerable<SyncedEntry<float>> AllEntries =>
        new[] { NoneStrength, RainyStrength, StormyStrength, FoggyStrength, FloodedStrength, EclipsedStrength, DustCloudsStrength, MovingFogStrength, FlashlightReflection, SteamLeakStrength, SteamLeakSize };

    private static ConfigFile CreateInMemoryConfig()
    {
        // The GUID gives every instance its own path in the temp folder, so two configs never
        // share a file.
        string configFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"{Plugin.ModId}.{System.Guid.NewGuid():N}.cfg");
        // With saveOnInit false and SaveOnConfigSet off, BepInEx does not write the file on
        // construction or when a value is set.
        return new ConfigFile(configFilePath, false) { SaveOnConfigSet = false };
    }

    /// <summary>
    /// AcceptableValueRange makes BepInEx clamp loaded and assigned values into [min, max]; for
    /// example, 1.5 with max 1 becomes 1.
    /// </summary>
    private static SyncedEntry<float> Bind(ConfigFile cfg, ConfigDefinition definition, float defaultValue, string description, float min, float max)
        => cfg.BindSyncedEntry(definition, defaultValue, new ConfigDescription(description, new AcceptableValueRange<float>(min, max)));
}

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;

namespace TolerableFog;

/// <summary>
/// The <c>[Strength (Modded)]</c> settings, one per modded weather that WeatherRegistry registers,
/// delivered to the clients as the synced string <see cref="FogConfig.ModdedWeatherStrengths"/>.
/// </summary>
internal static class ModdedWeatherStrengths
{
    internal const string Section = "Strength (Modded)";

    private static ConfigFile? _config;

    private static readonly Dictionary<string, ConfigEntry<float>> Entries = new();

    internal static void Init(ConfigFile config)
    {
        _config = config;
    }

    /// <summary>
    /// WeatherRegistry registers weathers after every plug-in's Awake, so each tick gives a newly
    /// registered modded weather its setting, then publishes all the modded settings.
    /// </summary>
    internal static void Poll()
    {
        if (_config == null)
        {
            return;
        }
        foreach (string name in WeatherRegistryCompat.ModdedWeatherNames())
        {
            if (!Entries.ContainsKey(name))
            {
                Entries[name] = _config.Bind(new ConfigDefinition(Section, name), 0.2f,
                    new ConfigDescription($"Fog density while it is {name}. 1 = vanilla, 0 = no fog, above 1 = denser.",
                        new AcceptableValueRange<float>(FogConfig.StrengthMin, FogConfig.StrengthMax)));
            }
        }
        string strengths = string.Join(";", Entries.Select(e => $"{e.Key}={e.Value.Value.ToString(CultureInfo.InvariantCulture)}"));
        if (Plugin.Settings.ModdedWeatherStrengths.LocalValue != strengths)
        {
            Plugin.Settings.ModdedWeatherStrengths.LocalValue = strengths;
        }
    }

    /// <summary>The host's strength for a modded weather; false when it sent none for that weather.</summary>
    internal static bool TryGetStrength(LevelWeatherType weather, out float strength)
    {
        strength = 0f;
        string? name = WeatherRegistryCompat.NameOf(weather);
        if (name == null)
        {
            return false;
        }
        foreach (string pair in Plugin.Settings.ModdedWeatherStrengths.Value.Split(';'))
        {
            int eq = pair.LastIndexOf('=');
            if (eq > 0 && pair.Substring(0, eq) == name)
            {
                return float.TryParse(pair.Substring(eq + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out strength);
            }
        }
        return false;
    }
}

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using WeatherRegistry;
using WeatherRegistry.Enums;

namespace TolerableFog;

/// <summary>
/// Reads WeatherRegistry's stacked and modded weathers. Its calls sit in methods of their own, so
/// nothing of it is loaded when it is absent.
/// </summary>
internal static class WeatherRegistryCompat
{
    private const string Guid = "mrov.WeatherRegistry";

    internal static bool IsLoaded => Chainloader.PluginInfos.ContainsKey(Guid);

    /// <summary>Every weather whose effect is on now; null when WeatherRegistry is absent.</summary>
    internal static List<LevelWeatherType>? ActiveEffects() => IsLoaded ? CurrentEffectTypes() : null;

    /// <summary>The weather's name; null when WeatherRegistry is absent or does not know it.</summary>
    internal static string? NameOf(LevelWeatherType type) => IsLoaded ? WeatherName(type) : null;

    /// <summary>The names of the registered modded weathers; none when WeatherRegistry is absent.</summary>
    internal static List<string> ModdedWeatherNames() => IsLoaded ? ModdedNames() : new List<string>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static List<LevelWeatherType> CurrentEffectTypes() => WeatherManager.CurrentEffectTypes;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string? WeatherName(LevelWeatherType type) => WeatherManager.GetWeather(type)?.Name;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static List<string> ModdedNames()
        => WeatherManager.Weathers.FindAll(w => w.Type == WeatherType.Modded).ConvertAll(w => w.Name);
}

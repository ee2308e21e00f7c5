using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using LethalConfig;
using LethalConfig.ConfigItems;

namespace TolerableFog;

/// <summary>Shows the fog settings in LethalConfig's menu as live sliders.</summary>
internal static class LethalConfigCompat
{
    internal static bool IsLoaded => Chainloader.PluginInfos.ContainsKey("ainavt.lc.lethalconfig");

    /// <summary>
    /// A slider per float setting. The fog follows setting changes live, so none asks for a
    /// restart. Kept in a method of its own, so nothing of LethalConfig loads when it is absent.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Register(ConfigFile config)
    {
        foreach (ConfigEntryBase entry in config.Values)
        {
            if (entry is ConfigEntry<float> floatEntry)
            {
                LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(floatEntry, requiresRestart: false));
            }
        }
    }
}

using GameNetcodeStuff;
using HarmonyLib;

namespace TolerableFog;

/// <summary>Every frame, in orbit and on moons: the cheap fog maintenance, whose first call runs the first Refresh.</summary>
[HarmonyPatch(typeof(StartOfRound), "Update")]
internal static class StartOfRoundPatch
{
    private static void Postfix() => FogController.Tick();
}

/// <summary>The game writes the Foggy weather's fog once per landing.</summary>
[HarmonyPatch(typeof(TimeOfDay), nameof(TimeOfDay.SetWeatherBasedOnVariables))]
internal static class TimeOfDayPatch
{
    private static void Postfix(TimeOfDay __instance) => FogController.OnFoggyWeatherSet(__instance);
}

/// <summary>The game applies the local fog of the audio zone the spectated player is in.</summary>
[HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.SetSpectatedPlayerEffects))]
internal static class PlayerControllerBPatch
{
    private static void Postfix(PlayerControllerB __instance) => FogController.OnPlayerEffectsSet(__instance);
}

[HarmonyPatch(typeof(SteamValveHazard))]
internal static class SteamValveHazardPatch
{
    [HarmonyPatch("Start")]
    [HarmonyPostfix]
    private static void StartPostfix(SteamValveHazard __instance) => FogController.OnSteamValveStart(__instance);

    [HarmonyPatch("Update")]
    [HarmonyPostfix]
    private static void UpdatePostfix(SteamValveHazard __instance) => FogController.OnSteamValveUpdated(__instance);
}

/// <summary>A moon's level is ready: its fogs are scaled, dumped to the debug log and checked.</summary>
[HarmonyPatch(typeof(RoundManager), "FinishGeneratingLevel")]
internal static class RoundManagerPatch
{
    private static void Postfix()
    {
        // Fix Camera Resolutions may have loaded after this plug-in's Awake.
        FixCameraResolutionsCompat.EnsurePatched("level load");
        FogController.Refresh();
        FogDiagnostics.LogFogObjects();
        FixCameraResolutionsCompat.VerifyVolumetrics();
    }
}

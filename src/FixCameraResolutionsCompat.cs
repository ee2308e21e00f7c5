using System;
using System.Reflection;
using System.Text;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace TolerableFog;

/// <summary>
/// Neutralises Fix Camera Resolutions' fog option, which would otherwise override TolerableFog.
/// </summary>
/// <remarks>
/// Only the code is patched, so it no longer drives fog:
/// <list type="bullet">
/// <item><c>UpdateVolume</c> is skipped (so it no longer deactivates fog volumes),</item>
/// <item><c>UpdateHDCameraData</c> runs normally, but afterwards the volumetric-fog flag of the
/// camera is restored.</item>
/// </list>
/// Reflection is used, so nothing happens when that mod is absent.
/// </remarks>
internal static class FixCameraResolutionsCompat
{
    /// <summary>
    /// Looked up by full name. If the type is renamed, the lookup returns null and the method
    /// returns without patching or logging.
    /// </summary>
    private const string PatchesTypeName = "Rumi.FixCameraResolutions.Fogs.FCRHDRPPatches";

    private static bool _patched;

    /// <summary>
    /// The log reason that means "patched during plugin startup"; only patching at a later point
    /// may produce the warning in <see cref="EnsurePatched"/>.
    /// </summary>
    internal const string StartupReason = "plugin startup";

    /// <summary>
    /// Cameras that render with volumetric fog off on purpose, so neither the restore nor the
    /// verification touches or warns about them.
    /// </summary>
    private static readonly string[] VolumetricsOffByDesign = { "MapCamera" };

    private static bool IsOffByDesign(string cameraName) => Array.IndexOf(VolumetricsOffByDesign, cameraName) >= 0;

    // Does nothing when the mod is absent or it has already been patched.
    internal static void EnsurePatched(string reason)
    {
        // Returning here leaves _patched false, so a later call can still patch once Harmony
        // exists.
        if (_patched || Plugin.Harmony == null) return;

        Type? patchesType = AccessTools.TypeByName(PatchesTypeName);
        if (patchesType == null) return;

        // Set before the try, so a missing method or a thrown exception is never retried on later
        // calls.
        _patched = true;

        try
        {
            MethodInfo? updateVolume = AccessTools.Method(patchesType, "UpdateVolume", new[] { typeof(Volume) });
            MethodInfo? updateHDCameraData = AccessTools.Method(patchesType, "UpdateHDCameraData", new[] { typeof(HDAdditionalCameraData) });
            if (updateVolume == null || updateHDCameraData == null)
            {
                Plugin.Logger.LogWarning("Fix Camera Resolutions is installed but its fog methods were not found (different version?); its fog option may override TolerableFog.");
                return;
            }

            // Used only for logging and the late-patch warning. It falls back to "unknown" when
            // the property is missing or returns null.
            string fogMode = AccessTools.Property(patchesType, "fogMode")?.GetValue(null)?.ToString() ?? "unknown";

            Plugin.Harmony.Patch(
                updateVolume,
                prefix: new HarmonyMethod(AccessTools.Method(typeof(FixCameraResolutionsCompat), nameof(SkipUpdateVolume)))
            );
            Plugin.Harmony.Patch(
                updateHDCameraData,
                postfix: new HarmonyMethod(AccessTools.Method(typeof(FixCameraResolutionsCompat), nameof(RestoreVolumetrics)))
            );

            // Run the neutralised rebuild now, so existing cameras pick up the restore right away.
            AccessTools.Method(patchesType, "UpdateAllHDCameraData")?.Invoke(null, null);

            Plugin.Logger.LogInfo($"Fix Camera Resolutions detected (fog mode: {fogMode}); patched during {reason}. TolerableFog's fog settings take precedence over its fog option.");

            // When patched later while a disabling mode is active, fog volumes it already switched
            // off may stay off.
            if (reason != StartupReason && (fogMode == "Disable" || fogMode == "ForceDisable"))
                Plugin.Logger.LogWarning($"Patched after startup while Fix Camera Resolutions' fog mode is {fogMode}: fog volumes that were enabled before this point may have been deactivated by it and stay off. This happens only if it loaded after TolerableFog.");
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogWarning($"Could not neutralise Fix Camera Resolutions' fog option: {ex}");
        }
    }

    /// <summary>
    /// A Harmony prefix returning false skips the original method.
    /// </summary>
    private static bool SkipUpdateVolume() => false;

    /// <summary>
    /// Restores the volumetric-fog flag after <c>UpdateHDCameraData</c> has run.
    /// </summary>
    private static void RestoreVolumetrics(HDAdditionalCameraData cameraData)
    {
        // Cameras on the off-by-design list get volumetrics forced off; every other camera gets
        // them back.
        bool enable = !IsOffByDesign(cameraData.name);

        // For an enabled camera the override bit is cleared, so volumetrics follow the default
        // frame settings. For an off-by-design camera the bit is set with the value false, which
        // forces them off.
        cameraData.renderingPathCustomFrameSettingsOverrideMask.mask[(uint)FrameSettingsField.Volumetrics] = !enable;
        cameraData.renderingPathCustomFrameSettings.SetEnabled(FrameSettingsField.Volumetrics, enable);
    }

    /// <summary>
    /// Log whether any camera currently has volumetric fog switched off.
    /// </summary>
    /// <remarks>
    /// Cameras that render with volumetric fog off by design are excluded.
    /// </remarks>
    internal static void VerifyVolumetrics()
    {
        try
        {
            // Unity returns only the enabled cameras here, so disabled ones are never checked.
            Camera[] cameras = Camera.allCameras;
            int offCount = 0;
            StringBuilder offNames = new StringBuilder();

            foreach (Camera camera in cameras)
            {
                HDAdditionalCameraData? cameraData = camera.GetComponent<HDAdditionalCameraData>();
                // Cameras without HD camera data have no frame settings to inspect.
                if (cameraData == null || IsOffByDesign(camera.name)) continue;

                bool overridden = cameraData.renderingPathCustomFrameSettingsOverrideMask.mask[(uint)FrameSettingsField.Volumetrics];
                bool enabled = cameraData.renderingPathCustomFrameSettings.IsEnabled(FrameSettingsField.Volumetrics);

                // Counted only when the override bit is set and the value is off. With the bit
                // clear, the default frame settings apply.
                if (overridden && !enabled)
                {
                    offCount++;
                    offNames.Append($" '{camera.name}'");
                }
            }

            if (offCount == 0)
                Plugin.Logger.LogDebug($"Volumetric fog check: OK ({cameras.Length} camera(s), none has volumetric fog switched off).");
            else
                Plugin.Logger.LogWarning($"Volumetric fog check: volumetric fog is switched OFF on {offCount} camera(s):{offNames}. " +
                                         "Something other than TolerableFog is overriding it.");
        }
        catch (Exception ex)
        {
            // The catch keeps this diagnostic from ever throwing into its caller.
            Plugin.Logger.LogWarning($"Volumetric fog check failed: {ex.Message}");
        }
    }
}

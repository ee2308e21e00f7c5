// Stand-in for Fix Camera Resolutions' fog option: it switches HDRP fog volumes and the cameras'
// volumetric fog off. Its mod runs UpdateVolume from a volume's start and UpdateHDCameraData from a
// camera's; here the host's part calls them there.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace Rumi.FixCameraResolutions.Fogs
{
    public enum FogMode { Vanilla, Disable, ForceDisable }

    public static class FCRHDRPPatches
    {
        /// <summary>The mod reads it from its own config; the host's part sets it.</summary>
        public static FogMode fogMode { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateVolume(Volume volume)
        {
            if (volume.sharedProfile != null && volume.sharedProfile.TryGet(out Fog fog))
                fog.active = fogMode != FogMode.Disable && fogMode != FogMode.ForceDisable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateHDCameraData(HDAdditionalCameraData cameraData)
        {
            cameraData.renderingPathCustomFrameSettingsOverrideMask.mask[(uint)FrameSettingsField.Volumetrics] = fogMode != FogMode.Vanilla;
            cameraData.renderingPathCustomFrameSettings.SetEnabled(FrameSettingsField.Volumetrics, fogMode == FogMode.Vanilla);
        }

        public static void UpdateAllHDCameraData()
        {
            foreach (HDAdditionalCameraData cameraData in Object.FindObjectsByType<HDAdditionalCameraData>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                UpdateHDCameraData(cameraData);
        }
    }
}

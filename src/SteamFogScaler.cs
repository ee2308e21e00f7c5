using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace TolerableFog;

/// <summary>
/// Sits on a steam valve and scales its fog volumes by the steam leak strength after the game's
/// animation has moved them each frame.
/// </summary>
internal class SteamFogScaler : MonoBehaviour
{
    private sealed class SteamFog
    {
        public LocalVolumetricFog Fog = null!;
        public float Vanilla;
        public float LastWritten;
    }

    private SteamFog[] _fogs = new SteamFog[0];

    /// <summary>Takes each fog's current mean free path as its vanilla value.</summary>
    internal void Init(LocalVolumetricFog[] fogs)
    {
        _fogs = System.Array.ConvertAll(fogs, f => new SteamFog { Fog = f, Vanilla = f.parameters.meanFreePath, LastWritten = f.parameters.meanFreePath });
    }

    private void LateUpdate()
    {
        foreach (SteamFog steam in _fogs)
        {
            if (steam.Fog == null)
            {
                continue;
            }
            float current = steam.Fog.parameters.meanFreePath;
            // A value this scaler did not write comes from the game and becomes the new vanilla
            // value, so it is scaled once and not on top of the earlier scale.
            if (!Mathf.Approximately(current, steam.LastWritten))
            {
                steam.Vanilla = current;
            }
            steam.LastWritten = FogController.ScaleByStrength(steam.Vanilla, FogController.SteamStrength);
            FogController.SetMeanFreePath(steam.Fog, steam.LastWritten);
        }
    }
}

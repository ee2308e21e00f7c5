// Stand-in for the game's own classes that TolerableFog reads and patches. Each method does, in plain
// form, only what the game does there that the plug-in reacts to.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

public enum LevelWeatherType
{
    None = -1,
    DustClouds = 0,
    Rainy = 1,
    Stormy = 2,
    Foggy = 3,
    Flooded = 4,
    Eclipsed = 5,
}

public class TimeOfDay : MonoBehaviour
{
    public static TimeOfDay Instance { get; private set; } = null!;

    public LevelWeatherType currentLevelWeather = LevelWeatherType.None;
    public LocalVolumetricFog? foggyWeather;
    public float currentWeatherVariable;

    private void Awake() => Instance = this;

    /// <summary>Writes the Foggy weather's fog from the weather variable, once per landing.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetWeatherBasedOnVariables()
    {
        if (currentLevelWeather == LevelWeatherType.Foggy && foggyWeather != null)
            foggyWeather.parameters.meanFreePath = currentWeatherVariable;
    }
}

public class RoundManager : MonoBehaviour
{
    public static RoundManager Instance { get; private set; } = null!;

    public LocalVolumetricFog? indoorFog;

    private void Awake() => Instance = this;

    /// <summary>The moon's level is generated: the weather takes effect.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FinishGeneratingLevel() => TimeOfDay.Instance.SetWeatherBasedOnVariables();
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance { get; private set; } = null!;

    public PlayerControllerB? localPlayerController;
    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
    }
}

public class AudioReverbTrigger : MonoBehaviour
{
    public bool toggleLocalFog;
    public float fogEnabledAmount = 10f;
    public LocalVolumetricFog? localFog;
}

public class SteamValveHazard : MonoBehaviour
{
    public Animator? fogAnimator;
    public float currentFogSize;
    /// <summary>Host's part: the valve has burst and leaks.</summary>
    public bool valveHasBurst;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }

    /// <summary>While the valve leaks, its fog grows and drives the fog animation.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!valveHasBurst || fogAnimator == null)
            return;
        currentFogSize = Mathf.Min(currentFogSize + Time.deltaTime * 0.1f, 1f);
        fogAnimator.SetFloat("time", currentFogSize);
    }
}

public class FlashlightItem : MonoBehaviour
{
    public Light? flashlightBulb;
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public PlayerControllerB? spectatedPlayerScript;
        public AudioReverbTrigger? currentAudioTrigger;
        public Light[] allHelmetLights = new Light[0];

        /// <summary>Applies the audio zone the spectated player stands in, its local fog included.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSpectatedPlayerEffects(bool allPlayersDead = false)
        {
            AudioReverbTrigger? t = spectatedPlayerScript != null ? spectatedPlayerScript.currentAudioTrigger : null;
            if (t != null && t.localFog != null)
                t.localFog.parameters.meanFreePath = t.toggleLocalFog ? t.fogEnabledAmount : 200f;
        }
    }
}

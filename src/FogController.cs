using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using GameNetcodeStuff;

namespace TolerableFog
{
    /// <summary>
    /// Scales the vanilla fog at runtime from cached vanilla baselines. Anything that reassigns
    /// the value afterwards is recaptured and rescaled.
    /// </summary>
    internal static class FogController
    {
        /// <summary>
        /// Mean free path large enough to render as no fog at all, for when the strength slider is
        /// at zero.
        /// </summary>
        private const float FogOffDistance = 1e6f;

        /// <summary>How often the full component scan re-runs, which picks up fog components in lobbies and on moons visited later.</summary>
        private const float RescanInterval = 3f;

        /// <summary>
        /// Vanilla value of the indoor fog. It is captured once for each fog instance and is not
        /// re-read when that fog is rewritten, so every refresh scales from this value and never
        /// from an already scaled one.
        /// </summary>
        private struct FogBaseline
        {
            public LocalVolumetricFog Fog;

            public float MeanFreePath;
        }

        private static FogBaseline? _indoor;

        private static readonly List<ManagedFogEntry> ManagedFogs = new();
        private static readonly List<GlobalFogEntry> GlobalFogs = new();
        private static readonly HashSet<LocalVolumetricFog> SteamFogs = new();

        /// <summary>
        /// Keeps each light's dimmer as it was when the light was first seen. Scaling always starts
        /// from that value, so repeated refreshes don't compound. Entries don't keep destroyed
        /// lights alive.
        /// </summary>
        private static readonly ConditionalWeakTable<HDAdditionalLightData, StrongBox<float>> LightBaselines = new();

        /// <summary>
        /// NaN is unequal to every value, including NaN, so the first RefreshIfSettingsChanged
        /// always finds a change and runs Refresh.
        /// </summary>
        private static float _lastStrength = float.NaN;
        private static float _lastMovingStrength = float.NaN;
        private static float _lastReflection = float.NaN;
        private static float _lastSteamStrength = float.NaN;
        private static float _lastSteamSize = float.NaN;

        /// <summary>Cached current strength, computed once on first query per frame and reused for the rest of that frame.</summary>
        private static float _strengthCache;
        /// <summary>
        /// Time.frameCount is never negative, so -1 forces a fresh computation on the next query.
        /// </summary>
        private static int _strengthFrame = -1;

        /// <summary>
        /// A fog the game controls and the mod follows: <c>Base</c> is the game's own value for it,
        /// <c>LastWritten</c> the scaled value the mod set.
        /// </summary>
        private sealed class FollowedFog
        {
            public LocalVolumetricFog Fog;
            public float Base;
            public float LastWritten; // the value most recently scaled and set
        }

        private sealed class ManagedFogEntry
        {
            public LocalVolumetricFog Fog;
            public float BaseMeanFreePath;
            public float LastWritten;
            public bool IsMoving;
        }

        private sealed class GlobalFogEntry
        {
            public Fog Component;
            public float BaseMeanFreePath;
            public float LastWritten;
        }

        private static FollowedFog _foggy;

        internal static LevelWeatherType CurrentWeather
        {
            get
            {
                TimeOfDay t = TimeOfDay.Instance;
                // With no TimeOfDay, as in a lobby, this reads as None.
                return t != null ? t.currentLevelWeather : LevelWeatherType.None;
            }
        }

        private static float _nextTick;
        private static float _nextRescan;

        internal static float WeatherStrength(LevelWeatherType weather)
        {
            // A value missing from the enum is a modded weather, so its strength
            // is asked of WeatherRegistry first.
            if (!Enum.IsDefined(typeof(LevelWeatherType), weather)
                && ModdedWeatherStrengths.TryGetStrength(weather, out float modded))
            {
                // A modded value is clamped to 0..1 just like a configured one.
                return Mathf.Clamp(modded, FogConfig.StrengthMin, FogConfig.StrengthMax);
            }
            return Mathf.Clamp(Plugin.Settings.StrengthFor(weather).Value, FogConfig.StrengthMin, FogConfig.StrengthMax);
        }

        /// <summary>
        /// Get the current weather fog's strength, computed once per frame. When WeatherRegistry
        /// reports several stacked effects (see <see cref="WeatherRegistryCompat.ActiveEffects"/>),
        /// every stacked effect's strength is multiplied instead of taking just one.
        /// </summary>
        internal static float CurrentStrength
        {
            get
            {
                if (_strengthFrame != Time.frameCount)
                {
                    _strengthCache = ComputeCurrentStrength();
                    _strengthFrame = Time.frameCount;
                }
                return _strengthCache;
            }
        }

        private static float ComputeCurrentStrength()
        {
            List<LevelWeatherType> active = WeatherRegistryCompat.ActiveEffects();
            if (active != null && active.Count > 0)
            {
                // Stacked strengths multiply. For example, 0.5 and 0.4 give 0.2, so stacking fog
                // weathers gives less fog than either one alone would.
                float product = 1f;
                int counted = 0;
                foreach (LevelWeatherType e in active)
                {
                    // A stacked None is skipped, so it only counts when it is
                    // the only active effect.
                    if (e != LevelWeatherType.None || active.Count <= 1)
                    {
                        product *= WeatherStrength(e);
                        counted++;
                    }
                }
                // If every stacked entry was a skipped None, for example [None, None], nothing was
                // counted and the game's single weather is used instead.
                if (counted > 0)
                {
                    return Mathf.Min(product, 1f);
                }
            }
            return WeatherStrength(CurrentWeather);
        }

        private static string WeatherLabel(LevelWeatherType type)
        {
            // A modded weather that WeatherRegistry can't name is shown by its number.
            return Enum.IsDefined(typeof(LevelWeatherType), type)
                ? type.ToString()
                : WeatherRegistryCompat.NameOf(type) ?? $"Modded({(int)type})";
        }

        /// <summary>
        /// Human-readable name(s) of the current weather for log lines.
        /// WeatherRegistry stacks several weathers at once, so a stacked set
        /// (<see cref="WeatherRegistryCompat.ActiveEffects"/>) joins with "+"
        /// rather than naming only one of them.
        /// </summary>
        internal static string DescribeCurrentWeather()
        {
            List<LevelWeatherType> active = WeatherRegistryCompat.ActiveEffects();
            if (active != null && active.Count > 0)
            {
                var names = new List<string>();
                foreach (LevelWeatherType e in active)
                {
                    names.Add(WeatherLabel(e));
                }
                return string.Join("+", names);
            }
            return WeatherLabel(CurrentWeather);
        }

        /// <summary>
        /// Strength for scrolling, textured fog specifically, used instead of
        /// <see cref="CurrentStrength"/> for those volumes.
        /// </summary>
        internal static float MovingStrength
        {
            get { return Mathf.Clamp(Plugin.Settings.MovingFogStrength.Value, FogConfig.MovingStrengthMin, FogConfig.MovingStrengthMax); }
        }

        /// <summary>Multiplier on every fog light's volumetric dimmer (reflection off of falling fog).</summary>
        internal static float Reflection
        {
            get { return Mathf.Clamp(Plugin.Settings.FlashlightReflection.Value, FogConfig.ReflectionMin, FogConfig.ReflectionMax); }
        }

        /// <summary>Strength setting for steam leak fog.</summary>
        internal static float SteamStrength
        {
            get { return Mathf.Clamp(Plugin.Settings.SteamLeakStrength.Value, FogConfig.SteamStrengthMin, FogConfig.SteamStrengthMax); }
        }

        /// <summary>Size setting for steam leak fog.</summary>
        internal static float SteamSize
        {
            get { return Mathf.Clamp(Plugin.Settings.SteamLeakSize.Value, FogConfig.SteamSizeMin, FogConfig.SteamSizeMax); }
        }

        /// <summary>
        /// Divides a vanilla mean free path by a strength (0 to 1), so weaker fog means a larger
        /// free path, i.e. the fog extends further and is less dense. At strength 1 the vanilla
        /// value is kept; at (near) zero strength <see cref="FogOffDistance"/> is used. The result
        /// is never below 1.
        /// </summary>
        internal static float ScaleByStrength(float vanilla, float strength)
        {
            // At strength 1 the vanilla value is returned untouched, even when it is below 1.
            if (Mathf.Approximately(strength, 1f))
            {
                return vanilla;
            }
            // For example, vanilla 20 at strength 0.5 gives 40. Any strength at or below 0.0001
            // gives 1e6.
            float scaled = strength <= 0.0001f ? FogOffDistance : vanilla / strength;
            return Mathf.Max(1f, scaled);
        }

        internal static float ScaleMeanFreePath(float vanilla)
        {
            return ScaleByStrength(vanilla, CurrentStrength);
        }

        /// <summary>Like <see cref="ScaleMeanFreePath"/>, but for scrolling/textured fog volumes, scaled by <see cref="MovingStrength"/> instead of the full weather strength.</summary>
        private static float ScaleMovingMeanFreePath(float vanilla)
        {
            return ScaleByStrength(vanilla, MovingStrength);
        }

        /// <summary>Picks the right scale for a managed fog entry: moving/textured fog uses the moving fog slider, everything else uses the weather strength.</summary>
        private static float ScaleManaged(ManagedFogEntry entry)
        {
            return entry.IsMoving ? ScaleMovingMeanFreePath(entry.BaseMeanFreePath) : ScaleMeanFreePath(entry.BaseMeanFreePath);
        }

        /// <summary>
        /// Assigns a fog's mean free path only when it actually changes.
        /// </summary>
        internal static void SetMeanFreePath(LocalVolumetricFog fog, float value)
        {
            // parameters is a struct, so the edited copy has to be assigned back before it takes
            // effect.
            var p = fog.parameters;
            // Unchanged fogs are not written again, so a tick where nothing changed leaves every
            // fog as it was.
            if (Mathf.Approximately(p.meanFreePath, value))
            {
                return;
            }
            p.meanFreePath = value;
            fog.parameters = p;
        }

        private static void SetGlobalMeanFreePath(Fog fog, float value)
        {
            if (!Mathf.Approximately(fog.meanFreePath.value, value))
            {
                fog.meanFreePath.value = value;
            }
        }

        private static void Apply(in FogBaseline baseline)
        {
            SetMeanFreePath(baseline.Fog, ScaleMeanFreePath(baseline.MeanFreePath));
        }

        private static string PathOf(Transform t)
        {
            string path = t.name;
            for (Transform p = t.parent; p != null; p = p.parent)
            {
                path = p.name + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// Called from the TimeOfDay.SetWeatherBasedOnVariables postfix, where the game writes the
        /// Foggy fog once per landing. When the weather is Foggy, the game's Foggy fog is rescaled
        /// and followed from its current value.
        /// </summary>
        internal static void OnFoggyWeatherSet(TimeOfDay timeOfDay)
        {
            if (timeOfDay.currentLevelWeather != LevelWeatherType.Foggy || timeOfDay.foggyWeather == null)
            {
                return;
            }
            LocalVolumetricFog fog = timeOfDay.foggyWeather;
            float baseValue = fog.parameters.meanFreePath;
            float applied = ScaleMeanFreePath(baseValue);
            SetMeanFreePath(fog, applied);
            // Base is the game's unscaled value read just before the write, so RefreshFoggyWeather
            // later scales from it and not from the scaled result.
            _foggy = new FollowedFog { Fog = fog, Base = baseValue, LastWritten = applied };
            Plugin.Logger.LogDebug($"Foggy weather (game set it): {baseValue} -> {fog.parameters.meanFreePath}");
        }

        /// <summary>
        /// Called from the PlayerControllerB.SetSpectatedPlayerEffects postfix. Rescales the local
        /// fog of the audio zone the spectated player is in, when that zone toggles local fog.
        /// </summary>
        internal static void OnPlayerEffectsSet(PlayerControllerB player)
        {
            PlayerControllerB spectated = player.spectatedPlayerScript;
            AudioReverbTrigger zone = spectated != null ? spectated.currentAudioTrigger : null;
            if (zone == null || zone.localFog == null || !zone.toggleLocalFog)
            {
                return;
            }
            // Scales from the zone's own fogEnabledAmount rather than from the fog's current
            // value, so calling this again gives the same result instead of compounding.
            SetMeanFreePath(zone.localFog, ScaleMeanFreePath(zone.fogEnabledAmount));
        }

        /// <summary>
        /// Dims a fog light's volumetric output, which is what makes it visibly light up the fog. Lights with lower volumetric
        /// dimmer produce less volumetric light in the fog.
        /// </summary>
        internal static bool ApplyLight(Light light)
        {
            if (light == null)
            {
                return false;
            }
            var hd = light.GetComponent<HDAdditionalLightData>();
            if (hd == null || !hd.affectsVolumetric)
            {
                return false;
            }
            // The factory runs only on a light's first visit. For example, with a baseline of 1
            // and reflection 0.5, every call sets 0.5.
            StrongBox<float> baseline = LightBaselines.GetValue(hd, h => new StrongBox<float>(h.volumetricDimmer));
            // 16 is HDRP's maximum volumetric dimmer.
            hd.volumetricDimmer = Mathf.Clamp(baseline.Value * Reflection, 0f, 16f);
            return true;
        }

        internal static void Refresh()
        {
            // Never carry a strength cached on a previous frame into the rescale below - the slider
            // value may have changed since then, and Refresh is the way settings edits take effect.
            _strengthFrame = -1;
            float strength = CurrentStrength;
            // These are recorded before the fogs are rescaled. RefreshIfSettingsChanged compares
            // against them, and a Refresh it starts does not start another.
            _lastStrength = strength;
            _lastMovingStrength = MovingStrength;
            _lastReflection = Reflection;
            _lastSteamStrength = SteamStrength;
            _lastSteamSize = SteamSize;

            // Foggy and indoor fog are handled here. RefreshManagedFogs leaves them out, so each
            // fog is scaled by only one path.
            bool foggyWeather = RefreshFoggyWeather();
            bool indoor = RefreshIndoorFog();
            int sceneFogs = RefreshManagedFogs();
            int globalFogs = RefreshGlobalFogs();
            int lights = RefreshLights();
            RefreshAreaFog();

            int steamFogValves = CountSteamValves();

            RoundManager rm = RoundManager.Instance;
            bool indoorFogActive = rm != null && rm.indoorFog != null && rm.indoorFog.gameObject.activeSelf;

            string foggyDetail = "";
            if (foggyWeather && _foggy != null)
            {
                foggyDetail = $" [attenuation {_foggy.Base} -> {_foggy.Fog.parameters.meanFreePath}]";
            }

            Plugin.Logger.LogDebug(
                $"Refresh | weather={DescribeCurrentWeather()} strength={strength} | movingFog={_lastMovingStrength}, " +
                $"reflection={_lastReflection}, steamStrength={_lastSteamStrength}, steamSize={_lastSteamSize} | " +
                $"foggy weather fog={(foggyWeather ? "found" : "missing")}{foggyDetail}, indoor fog applied={indoor} (active={indoorFogActive}), " +
                $"scene fogs={sceneFogs}, global fog volumes={globalFogs}, lights={lights}, steam valves={steamFogValves}");
        }

        /// <summary>Cheap per-frame maintenance: strength polling and reapplying. The full component scan only runs at a long interval.</summary>
        internal static void Tick()
        {
            if (Time.unscaledTime < _nextTick)
            {
                return;
            }
            // Runs at most four times a second. Unscaled time keeps it running when the time scale
            // is zero.
            _nextTick = Time.unscaledTime + 0.25f;

            // Must come before the comparison below, so a change here is applied this
            // same tick rather than waiting for some later, unrelated one.
            ModdedWeatherStrengths.Poll();
            RefreshIfSettingsChanged();

            // A settings change above has already rescaled the Foggy fog, so this only catches
            // writes the game made on its own.
            if (FoggyFogWasRewritten())
            {
                RefreshFoggyWeather();
            }

            ReapplyRewrittenFogs();

            if (Time.unscaledTime >= _nextRescan)
            {
                // The scan finds every object in the scene, so it runs every 3 seconds instead of
                // every tick.
                _nextRescan = Time.unscaledTime + RescanInterval;
                RefreshManagedFogs();
                RefreshGlobalFogs();
            }
        }

        /// <summary>
        /// Some fogs are rewritten by the game on its own schedule, which resets this scaling. So
        /// every tick, for every fog registered here, the current value is compared against what
        /// the mod last wrote: an unexpected change re-captures that new value as the new baseline
        /// and reapplies the scale.
        /// </summary>
        private static void ReapplyRewrittenFogs()
        {
            foreach (ManagedFogEntry entry in ManagedFogs)
            {
                if (entry.Fog == null)
                {
                    continue;
                }
                // Anything other than the last written value means the game wrote over it. A game
                // write that lands on exactly the scaled value is not seen.
                if (!Mathf.Approximately(entry.Fog.parameters.meanFreePath, entry.LastWritten))
                {
                    // The game's new value becomes the unscaled baseline and is scaled once, not
                    // on top of the earlier scale.
                    entry.BaseMeanFreePath = entry.Fog.parameters.meanFreePath;
                    ApplyManaged(entry);
                }
            }
            foreach (GlobalFogEntry entry in GlobalFogs)
            {
                if (entry.Component == null)
                {
                    continue;
                }
                if (!Mathf.Approximately(entry.Component.meanFreePath.value, entry.LastWritten))
                {
                    entry.BaseMeanFreePath = entry.Component.meanFreePath.value;
                    ApplyGlobal(entry);
                }
            }
        }

        /// <summary>Recomputes and applies the scaled mean free path for one managed fog entry, recording what was written.</summary>
        private static void ApplyManaged(ManagedFogEntry entry)
        {
            float applied = ScaleManaged(entry);
            SetMeanFreePath(entry.Fog, applied);
            entry.LastWritten = applied;
        }

        /// <summary>Recomputes and applies the scaled mean free path for one tracked global fog, recording what was written.</summary>
        private static void ApplyGlobal(GlobalFogEntry entry)
        {
            float applied = ScaleMeanFreePath(entry.BaseMeanFreePath);
            SetGlobalMeanFreePath(entry.Component, applied);
            entry.LastWritten = applied;
        }

        /// <summary>
        /// Refreshes when <see cref="CurrentStrength"/>, <see cref="MovingStrength"/>,
        /// <see cref="Reflection"/>, <see cref="SteamStrength"/> or <see cref="SteamSize"/>
        /// differs from the value last applied.
        /// </summary>
        internal static void RefreshIfSettingsChanged()
        {
            if (Plugin.Settings == null)
            {
                return;
            }
            // CurrentStrength must be recomputed fresh here, not reused from a cache taken earlier
            // this same frame, or a settings change made between then and now would never be picked up.
            _strengthFrame = -1;
            // Exact comparison works because each value comes from the same clamped computation
            // every time.
            if (CurrentStrength != _lastStrength
                || MovingStrength != _lastMovingStrength
                || Reflection != _lastReflection
                || SteamStrength != _lastSteamStrength
                || SteamSize != _lastSteamSize)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Returns false when there is no Foggy weather fog instance to scale.
        /// </summary>
        private static bool RefreshFoggyWeather()
        {
            TimeOfDay t = TimeOfDay.Instance;
            LocalVolumetricFog fog = t != null ? t.foggyWeather : null;
            if (fog == null)
            {
                _foggy = null;
                return false;
            }

            float current = fog.parameters.meanFreePath;
            // A new fog instance is taken as unscaled at its current value.
            if (_foggy == null || _foggy.Fog != fog)
            {
                _foggy = new FollowedFog { Fog = fog, Base = current, LastWritten = current };
                Plugin.Logger.LogDebug($"Foggy weather fog found (vanilla attenuation {current}).");
            }
            else if (!Mathf.Approximately(current, _foggy.LastWritten))
            {
                // The game wrote a new value, so it becomes the baseline instead of being
                // overwritten with the old scaled one.
                _foggy.Base = current;
                Plugin.Logger.LogDebug($"Foggy weather fog was rewritten by the game (now {current}); following it.");
            }
            float applied = ScaleMeanFreePath(_foggy.Base);
            SetMeanFreePath(fog, applied);
            _foggy.LastWritten = applied;
            return true;
        }

        private static bool FoggyFogWasRewritten()
        {
            return _foggy != null && _foggy.Fog != null
                && !Mathf.Approximately(_foggy.Fog.parameters.meanFreePath, _foggy.LastWritten);
        }

        private static bool RefreshIndoorFog()
        {
            RoundManager rm = RoundManager.Instance;
            if (rm == null || rm.indoorFog == null)
            {
                return false;
            }
            LocalVolumetricFog fog = rm.indoorFog;
            // The baseline is recaptured only when RoundManager hands out a different fog object.
            if (!_indoor.HasValue || _indoor.Value.Fog != fog)
            {
                _indoor = new FogBaseline { Fog = fog, MeanFreePath = fog.parameters.meanFreePath };
            }
            Apply(_indoor.Value);
            return true;
        }

        private static int RefreshManagedFogs()
        {
            // Destroyed fogs compare equal to null and are dropped before the scan adds new ones.
            ManagedFogs.RemoveAll(e => e.Fog == null);
            // Fogs in this set are scaled by other paths: the Foggy weather, the indoor fog and
            // audio zone fogs. Keeping them out of ManagedFogs stops them being scaled twice.
            var known = new HashSet<LocalVolumetricFog>();
            TimeOfDay t = TimeOfDay.Instance;
            if (t != null && t.foggyWeather != null)
            {
                known.Add(t.foggyWeather);
            }
            RoundManager rm = RoundManager.Instance;
            if (rm != null && rm.indoorFog != null)
            {
                known.Add(rm.indoorFog);
            }
            foreach (AudioReverbTrigger zone in UnityEngine.Object.FindObjectsByType<AudioReverbTrigger>(
                FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (zone != null && zone.localFog != null)
                {
                    known.Add(zone.localFog);
                }
            }

            foreach (LocalVolumetricFog fog in UnityEngine.Object.FindObjectsByType<LocalVolumetricFog>(
                FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (fog == null || known.Contains(fog) || IsExcludedByRole(fog) || ManagedFogs.Exists(e => e.Fog == fog))
                {
                    continue;
                }

                float baseValue = fog.parameters.meanFreePath;
                bool isMoving = IsMovingFog(fog);
                // LastWritten starts at 0 and is set by ApplyManaged in the loop below, before any
                // tick compares against it.
                ManagedFogs.Add(new ManagedFogEntry { Fog = fog, BaseMeanFreePath = baseValue, IsMoving = isMoving });
                Plugin.Logger.LogDebug($"{(isMoving ? "Moving fog" : "Scene fog")}: '{PathOf(fog.transform)}' (vanilla attenuation {baseValue})");
            }

            foreach (ManagedFogEntry entry in ManagedFogs)
            {
                ApplyManaged(entry);
            }
            return ManagedFogs.Count;
        }

        /// <summary>
        /// Fog with a mask texture that scrolls counts as moving fog.
        /// </summary>
        private static bool IsMovingFog(LocalVolumetricFog fog)
        {
            var p = fog.parameters;
            // Moving fog needs both a mask texture and a nonzero scroll speed. A still mask counts
            // as scene fog.
            return p.volumeMask != null && p.textureScrollingSpeed.sqrMagnitude > 0f;
        }

        /// <summary>
        /// Drops scene fog volumes that are handled elsewhere or left alone.
        /// <see cref="SteamFogs"/> holds the steam valve hazards' fog volumes, which are handled
        /// by <see cref="OnSteamValveStart"/> instead.
        /// </summary>
        private static bool IsExcludedByRole(LocalVolumetricFog fog)
        {
            // Inactive parents are searched too, so steam fog under a disabled valve is still left
            // out before OnSteamValveStart claims it.
            if (SteamFogs.Contains(fog) || fog.GetComponentInParent<SteamValveHazard>(true) != null)
            {
                return true;
            }
            // Fog volumes named "exclusion" are left alone.
            return fog.name.IndexOf("exclusion", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Finds active global fog components in volume profiles that override the mean free path,
        /// and rescales each of them.
        /// </summary>
        private static int RefreshGlobalFogs()
        {
            GlobalFogs.RemoveAll(e => e.Component == null);
            foreach (Volume volume in UnityEngine.Object.FindObjectsByType<Volume>(
                FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                VolumeProfile profile = volume.sharedProfile;
                // Only fogs that override mean free path are taken. Volumes that share a profile
                // share its Fog component, and the Exists check adds that component only once.
                if (profile == null || !profile.TryGet(out Fog fog) || !fog.active
                    || !fog.meanFreePath.overrideState || GlobalFogs.Exists(e => e.Component == fog))
                {
                    continue;
                }

                float baseValue = fog.meanFreePath.value;
                GlobalFogs.Add(new GlobalFogEntry { Component = fog, BaseMeanFreePath = baseValue });
                Plugin.Logger.LogDebug($"Global fog: volume '{volume.name}' (vanilla attenuation {baseValue})");
            }

            foreach (GlobalFogEntry entry in GlobalFogs)
            {
                ApplyGlobal(entry);
            }
            return GlobalFogs.Count;
        }

        private static void RefreshAreaFog()
        {
            StartOfRound round = StartOfRound.Instance;
            if (round != null && round.localPlayerController != null)
            {
                OnPlayerEffectsSet(round.localPlayerController);
            }
        }

        private static int RefreshLights()
        {
            int count = 0;
            StartOfRound round = StartOfRound.Instance;
            if (round != null && round.allPlayerScripts != null)
            {
                foreach (PlayerControllerB player in round.allPlayerScripts)
                {
                    if (player == null || player.allHelmetLights == null)
                    {
                        continue;
                    }
                    foreach (Light light in player.allHelmetLights)
                    {
                        if (ApplyLight(light))
                        {
                            count++;
                        }
                    }
                }
            }
            // Inactive flashlights are included so their dimmer is already set when they turn on.
            foreach (FlashlightItem flashlight in UnityEngine.Object.FindObjectsByType<FlashlightItem>(
                FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (ApplyLight(flashlight.flashlightBulb))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Called from the SteamValveHazard.Update postfix: shrinks the valve's steam animation by
        /// the steam leak size setting while the steam is showing.
        /// </summary>
        internal static void OnSteamValveUpdated(SteamValveHazard valve)
        {
            float size = SteamSize;
            // At size 1 the animation is left untouched. A fog size of zero or less means no steam
            // is showing.
            if (size >= 1f || valve.fogAnimator == null || valve.currentFogSize <= 0f)
            {
                return;
            }
            // For example, a fog size of 0.8 with a size setting of 0.5 drives the animator at
            // 0.4.
            valve.fogAnimator.SetFloat("time", valve.currentFogSize * size);
        }

        private static void AddFogs(List<LocalVolumetricFog> into, LocalVolumetricFog[] found)
        {
            foreach (LocalVolumetricFog fog in found)
            {
                // Fog under the fog animator can also sit under the valve, so duplicates are
                // skipped.
                if (fog != null && !into.Contains(fog))
                {
                    into.Add(fog);
                }
            }
        }

        internal static void OnSteamValveStart(SteamValveHazard valve)
        {
            var fogs = new List<LocalVolumetricFog>();
            AddFogs(fogs, valve.GetComponentsInChildren<LocalVolumetricFog>(true));
            if (valve.fogAnimator != null)
            {
                AddFogs(fogs, valve.fogAnimator.GetComponentsInChildren<LocalVolumetricFog>(true));
            }
            if (fogs.Count == 0)
            {
                Plugin.Logger.LogWarning($"Steam valve '{valve.name}': no LocalVolumetricFog found under the valve or its fog animator, so SteamLeak/Strength can't affect it (SteamLeak/Size still works).");
                return;
            }

            // Steam fog taken over from the scene fog list gets its vanilla value back before the
            // steam fog scaler takes charge of it.
            foreach (LocalVolumetricFog fog in fogs)
            {
                // Once the fog is in SteamFogs, IsExcludedByRole keeps later rescans from adding
                // it back to ManagedFogs.
                SteamFogs.Add(fog);
                ManagedFogEntry entry = ManagedFogs.Find(e => e.Fog == fog);
                if (entry != null)
                {
                    // The entry's base is the game's value, so the steam scaler starts from
                    // unscaled fog.
                    SetMeanFreePath(fog, entry.BaseMeanFreePath);
                    ManagedFogs.Remove(entry);
                }
            }

            // An existing scaler is reused, so running Start again on the same valve does not add
            // a second one.
            SteamFogScaler scaler = valve.GetComponent<SteamFogScaler>();
            if (scaler == null)
            {
                scaler = valve.gameObject.AddComponent<SteamFogScaler>();
            }
            scaler.Init(fogs.ToArray());

            Plugin.Logger.LogDebug($"Steam valve '{valve.name}': tracking {fogs.Count} fog volume(s) [{string.Join(", ", fogs.ConvertAll(f => $"{f.name} (attenuation {f.parameters.meanFreePath})"))}]");
        }

        private static int CountSteamValves()
        {
            return UnityEngine.Object.FindObjectsByType<SteamValveHazard>(
                FindObjectsInactive.Include, FindObjectsSortMode.None).Length;
        }
    }
}

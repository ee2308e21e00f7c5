// Stand-in for Unity's engine types that TolerableFog touches (Camera, Light, Animator, Texture, Vector3,
// Time, Mathf) and for its player loop, which the host's part drives with EngineLoop.RunFrame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The enabled cameras on active objects.</summary>
        public static Camera[] allCameras => FindObjectsByType<Camera>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Where(c => c.enabled).ToArray();
    }

    public class Light : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> _floats = new();

        public void SetFloat(string name, float value) => _floats[name] = value;

        public float GetFloat(string name) => _floats.TryGetValue(name, out float value) ? value : 0f;
    }

    public class Texture : Object
    {
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float sqrMagnitude => x * x + y * y + z * z;

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static float Max(float a, float b) => a > b ? a : b;

        public static float Min(float a, float b) => a < b ? a : b;

        /// <summary>Equal within a small relative tolerance, as Unity compares floats.</summary>
        public static bool Approximately(float a, float b)
            => Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
    }

    /// <summary>Host's part: one frame of Unity's player loop.</summary>
    public static class EngineLoop
    {
        /// <summary>
        /// Advances Time, then on every active, enabled behaviour calls Awake if it was added while
        /// inactive, Start once, then Update, then LateUpdate.
        /// </summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            List<MonoBehaviour> live = Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .Where(b => b.enabled).ToList();
            foreach (MonoBehaviour b in live.Where(b => !b.awoken))
                b.Wake();
            foreach (MonoBehaviour b in live.Where(b => !b.started))
            {
                b.started = true;
                b.Call("Start");
            }
            foreach (MonoBehaviour b in live.Where(b => b != null))
                b.Call("Update");
            foreach (MonoBehaviour b in live.Where(b => b != null))
                b.Call("LateUpdate");
        }

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds; t += deltaTime)
                RunFrame(deltaTime);
        }
    }
}

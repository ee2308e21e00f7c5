/*
 * Writes one debug log entry listing every LocalVolumetricFog in the loaded scenes, inactive ones
 * included, with every field of its parameters read by reflection. It then lists up to 200
 * transforms whose names contain fog-like keywords, along with their component types. Any
 * exception is caught and logged as a warning, so the dump never throws to its caller.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace TolerableFog
{
    /// <summary>
    /// Dumps the fog-related scene objects and their actual parameter values to the debug log.
    /// </summary>
    internal static class FogDiagnostics
    {
        /// <summary>
        /// Caps the named-object section. Once the 201st match is reached, "(truncated)" is
        /// appended and the scan stops.
        /// </summary>
        private const int MaxNamedObjects = 200;

        internal static void LogFogObjects()
        {
            try
            {
                var report = new System.Text.StringBuilder("Fog object dump:");

                // The field list is read once and includes non-public instance fields, so every
                // member of the parameters struct is printed, not only public ones.
                FieldInfo[] fields = typeof(LocalVolumetricFogArtistParameters).GetFields(
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (LocalVolumetricFog fog in UnityEngine.Object.FindObjectsByType<LocalVolumetricFog>(
                    FindObjectsInactive.Include, FindObjectsSortMode.None))
                {
                    report.Append($"\n  LocalVolumetricFog '{PathOf(fog.transform)}' scene='{fog.gameObject.scene.name}' " +
                                  $"activeInHierarchy={fog.gameObject.activeInHierarchy} enabled={fog.enabled}");
                    // The struct is boxed once, so every FieldInfo.GetValue call reads the same
                    // copy.
                    object boxed = fog.parameters;
                    report.Append("\n      ");
                    report.Append(string.Join("; ", Array.ConvertAll(fields,
                        f => $"{f.Name}={Format(f.GetValue(boxed))}")));
                }

                string[] keywords = { "fog", "mist", "haze", "cloud", "smoke", "vapor", "steam" };
                int named = 0;
                report.Append("\n  Objects with fog-like names:");
                foreach (Transform t in UnityEngine.Object.FindObjectsByType<Transform>(
                    FindObjectsInactive.Include, FindObjectsSortMode.None))
                {
                    // The name is lowercased once, so the keyword checks ignore case. For example,
                    // "SteamLeak" matches "steam".
                    string lower = t.name.ToLowerInvariant();
                    bool match = false;
                    foreach (string k in keywords)
                    {
                        if (lower.Contains(k))
                        {
                            match = true;
                            break;
                        }
                    }
                    if (!match)
                    {
                        continue;
                    }
                    // The counter goes up before the cap check, so entries 1 to 200 are written
                    // and the 201st triggers truncation.
                    if (++named > MaxNamedObjects)
                    {
                        report.Append("\n    ... (truncated)");
                        break;
                    }
                    string compNames = "";
                    foreach (Component c in t.GetComponents<Component>())
                    {
                        // Components that compare equal to null are skipped. The Transform is
                        // skipped too, since every object has one.
                        if (c == null || c is Transform)
                        {
                            continue;
                        }
                        compNames += (compNames.Length == 0 ? "" : ", ") + c.GetType().Name;
                    }
                    report.Append($"\n    '{PathOf(t)}' scene='{t.gameObject.scene.name}' active={t.gameObject.activeInHierarchy} [{compNames}]");
                }
                Plugin.Logger.LogDebug(report.ToString());
            }
            catch (Exception e)
            {
                Plugin.Logger.LogWarning($"Fog object dump failed: {e}");
            }
        }

        /// <summary>Unity objects that were destroyed compare equal to null, so they are printed as "null"; live ones print as type and name.</summary>
        private static string Format(object value)
        {
            if (value == null)
            {
                return "null";
            }
            // Comparing as object only checks the reference. This second test uses Unity's
            // overloaded equality, which also treats destroyed objects as null.
            if (value is UnityEngine.Object uObj)
            {
                return uObj != null ? $"{uObj.GetType().Name}:{uObj.name}" : "null";
            }
            return value.ToString();
        }

        private static string PathOf(Transform t)
        {
            // Builds the path root-first by inserting each parent name at the front. For example,
            // "Fog" under "Outside" under "Level" becomes "Level/Outside/Fog".
            System.Text.StringBuilder path = new(t.name);
            for (Transform p = t.parent; p != null; p = p.parent)
            {
                path.Insert(0, p.name + "/");
            }
            return path.ToString();
        }
    }
}

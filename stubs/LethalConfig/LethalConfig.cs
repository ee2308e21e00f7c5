// Stand-in for LethalConfig's in-game settings menu: the items mods register, and the Apply that its
// menu button performs.
using System.Collections.Generic;
using BepInEx.Configuration;
using LethalConfig.ConfigItems;

namespace LethalConfig
{
    public static class LethalConfigManager
    {
        /// <summary>Host's part: the items shown in the menu.</summary>
        public static List<BaseConfigItem> Items { get; } = new();

        public static void AddConfigItem(BaseConfigItem configItem) => Items.Add(configItem);
    }
}

namespace LethalConfig.ConfigItems
{
    public abstract class BaseConfigItem
    {
        protected BaseConfigItem(ConfigEntryBase entry, bool requiresRestart)
        {
            BaseConfigEntry = entry;
            RequiresRestart = requiresRestart;
        }

        public ConfigEntryBase BaseConfigEntry { get; }
        public bool RequiresRestart { get; }
    }

    /// <summary>A slider whose ends are the entry's acceptable range.</summary>
    public class FloatSliderConfigItem : BaseConfigItem
    {
        private readonly ConfigEntry<float> _entry;

        public FloatSliderConfigItem(ConfigEntry<float> entry, bool requiresRestart) : base(entry, requiresRestart)
        {
            _entry = entry;
            var range = (AcceptableValueRange<float>)entry.Description.AcceptableValues!;
            Min = range.MinValue;
            Max = range.MaxValue;
        }

        public float Min { get; }
        public float Max { get; }

        /// <summary>Host's part: the user moved the slider to this value and pressed Apply.</summary>
        public void Apply(float value) => _entry.Value = value;
    }
}

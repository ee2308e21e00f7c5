// Stand-in for CSync 5, which syncs config entries from the host to the clients. There is no network
// here: this machine is the host, so an entry's Value is its local value.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using CSync.Lib;

namespace CSync.Lib
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncedEntryFieldAttribute : Attribute
    {
    }

    public class SyncedSettingChangedEventArgs<T> : EventArgs
    {
        public SyncedEntry<T> ChangedEntry { get; internal set; } = null!;
        public T OldValue { get; internal set; } = default!;
        public T NewValue { get; internal set; } = default!;
    }

    public sealed class SyncedEntry<T>
    {
        private T _value;

        public SyncedEntry(ConfigEntry<T> entry)
        {
            Entry = entry;
            _value = entry.Value;
            entry.SettingChanged += (_, _) =>
            {
                T old = _value;
                _value = entry.Value;
                Changed?.Invoke(this, new SyncedSettingChangedEventArgs<T> { ChangedEntry = this, OldValue = old, NewValue = _value });
            };
        }

        public ConfigEntry<T> Entry { get; }

        public T LocalValue
        {
            get => Entry.Value;
            set => Entry.Value = value;
        }

        /// <summary>The host's value; on the host that is the local one.</summary>
        public T Value => LocalValue;

        public event EventHandler<SyncedSettingChangedEventArgs<T>>? Changed;
    }

    public class SyncedConfig2<T> where T : SyncedConfig2<T>
    {
        public SyncedConfig2(string guid) => GUID = guid;

        public string GUID { get; }
    }

    public static class ConfigManager
    {
        /// <summary>The synced entries of each registered config, by its GUID.</summary>
        internal static readonly Dictionary<string, List<object>> Registered = new();

        /// <summary>Reads the config's [SyncedEntryField] fields; each must be set already.</summary>
        public static void Register<T>(T config) where T : SyncedConfig2<T>
        {
            Registered[config.GUID] = typeof(T)
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.IsDefined(typeof(SyncedEntryFieldAttribute)))
                .Select(f => f.GetValue(config) ?? throw new InvalidOperationException($"{f.Name} is not set before Register."))
                .ToList();
        }
    }
}

namespace CSync.Extensions
{
    public static class SyncedBindingExtensions
    {
        public static SyncedEntry<T> BindSyncedEntry<T>(this ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            => new(configFile.Bind(definition, defaultValue, description));
    }
}

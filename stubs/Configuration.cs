// Stands in for the app framework: settings that the scripting module reads.
using System.Collections.Concurrent;

namespace CybeLor.Configuration
{
    /// <summary>
    /// Key of a setting with its default value.
    /// </summary>
    public class SettingKey<T>(string name, T defaultValue)
    {
        /// <summary>Name of the setting.</summary>
        public string Name { get; } = name;

        /// <summary>Default value of the setting.</summary>
        public T DefaultValue { get; } = defaultValue;
    }

    /// <summary>
    /// Settings which store values in memory.
    /// </summary>
    public class Settings
    {
        readonly ConcurrentDictionary<string, object?> values = new();

        /// <summary>
        /// Get the stored value, or the key's default value.
        /// </summary>
        public T GetValueOrDefault<T>(SettingKey<T> key) =>
            this.values.TryGetValue(key.Name, out var value) && value is T typedValue ? typedValue : key.DefaultValue;

        /// <summary>
        /// Store a value.
        /// </summary>
        public void SetValue<T>(SettingKey<T> key, T value) =>
            this.values[key.Name] = value;
    }
}

// The module imports these two namespaces of the framework but calls nothing in them.
namespace CybeLor.IO
{
    /// <summary>Placeholder which makes the namespace exist.</summary>
    public static class IONamespace { }
}

namespace CybeLor.Logging
{
    /// <summary>Placeholder which makes the namespace exist.</summary>
    public static class LoggingNamespace { }
}

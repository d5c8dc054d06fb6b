// Stands in for the app framework: settings that the scripting module reads.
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
    /// Settings with nothing stored: each reads as its key's default value.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Get the value of the setting, which is the key's default value.
        /// </summary>
        public T GetValueOrDefault<T>(SettingKey<T> key) => key.DefaultValue;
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

/*
 * Script context for the example: data lives in a concurrent dictionary, the logger is the one
 * given at construction, and strings come from one private dictionary that PrepareStrings lets
 * callers fill.
 */
using System.Collections.Concurrent;
using CybeLor.AppSuite.Scripting;
using Microsoft.Extensions.Logging;

namespace Example;

// Context which the example runs scripts against: shared data, a script logger and prepared strings.
class ExampleContext(ILogger logger) : IContext
{
    readonly Dictionary<string, string?> strings = new();

    public IDictionary<string, object?> Data { get; } = new ConcurrentDictionary<string, object?>();

    public string? GetString(string key) => this.GetString(key, null);

    public string? GetString(string key, string? defaultValue) => this.strings.TryGetValue(key, out var value) ? value : defaultValue;

    public ILogger Logger => logger;

    public void PrepareStrings(Action<IDictionary<string, string?>> preparation) => preparation(this.strings);

    /// <summary>
    /// The culture name is ignored, so both overloads fill the same dictionary and a later
    /// preparation overwrites keys set by an earlier one.
    /// </summary>
    public void PrepareStrings(string? cultureName, Action<IDictionary<string, string?>> preparation) => preparation(this.strings);
}

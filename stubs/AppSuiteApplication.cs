// Stands in for the host application that loads the scripting module: an Avalonia application implementing IAppSuiteApplication.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using CybeLor.Configuration;
using Microsoft.Extensions.Logging;

namespace CybeLor.AppSuite
{
    /// <summary>
    /// Host application stand-in.
    /// </summary>
    public class AppSuiteApplication : Application, IAppSuiteApplication, INotifyPropertyChanged
    {
        CultureInfo cultureInfo = CultureInfo.CurrentUICulture;
        ILoggerFactory? loggerFactory;
        PropertyChangedEventHandler? propertyChanged;
        SynchronizationContext? synchronizationContext;
        volatile ThemeVariant themeVariant = ThemeVariant.Light;

        /// <summary>
        /// Initialize new <see cref="AppSuiteApplication"/> instance.
        /// </summary>
        public AppSuiteApplication()
        {
            // The variant is kept in a field so that strings and resources can be found from any thread.
            this.ActualThemeVariantChanged += (_, _) =>
            {
                this.themeVariant = this.ActualThemeVariant;
                this.propertyChanged?.Invoke(this, new(nameof(EffectiveThemeMode)));
            };
        }

        /// <inheritdoc/>
        public IDisposable AddCustomResource(IResourceProvider resource)
        {
            this.Resources.MergedDictionaries.Add(resource);
            return new Token(() => this.Resources.MergedDictionaries.Remove(resource));
        }

        /// <inheritdoc/>
        public IDisposable AddCustomStyle(IStyle style)
        {
            this.Styles.Add(style);
            return new Token(() => this.Styles.Remove(style));
        }

        /// <inheritdoc/>
        public Assembly Assembly => this.GetType().Assembly;

        /// <inheritdoc/>
        public Settings Configuration { get; } = new();

        /// <summary>
        /// Culture of the application; setting it loads the strings of the culture.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get => this.cultureInfo;
            set
            {
                if (this.cultureInfo.Equals(value))
                    return;
                this.cultureInfo = value;
                this.propertyChanged?.Invoke(this, new(nameof(CultureInfo)));
                this.LoadingStrings?.Invoke(this, value);
                this.StringsUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc/>
        public ThemeMode EffectiveThemeMode => this.themeVariant == ThemeVariant.Dark ? ThemeMode.Dark : ThemeMode.Light;

        /// <inheritdoc/>
        public T? FindResourceOrDefault<T>(object key, T? defaultValue = default) =>
            this.TryGetResource(key, this.themeVariant, out var value) && value is T typedValue ? typedValue : defaultValue;

        /// <inheritdoc/>
        public string GetFormattedString(string key, params object?[] args) =>
            string.Format(this.cultureInfo, this.GetStringNonNull(key), args);

        /// <inheritdoc/>
        public string? GetString(string key, string? defaultValue = null) =>
            this.FindResourceOrDefault<string>(key, defaultValue);

        /// <inheritdoc/>
        public NotificationIconColor GetNotificationIcon() =>
            OperatingSystem.IsMacOS() && this.EffectiveThemeMode == ThemeMode.Light ? NotificationIconColor.Black : NotificationIconColor.White;

        /// <inheritdoc/>
        public string GetStringNonNull(string key, string defaultValue = "") =>
            this.GetString(key, defaultValue) ?? defaultValue;

        /// <inheritdoc/>
        public override void Initialize()
        {
            this.Styles.Add(new FluentTheme());
            // Strings of the framework: names of notification icon colours.
            foreach (var name in Enum.GetNames<NotificationIconColor>())
                this.Resources[name] = name;
            this.themeVariant = this.ActualThemeVariant;
            this.synchronizationContext = new AvaloniaSynchronizationContext();
        }

        /// <inheritdoc/>
        public bool IsDebugMode { get; init; }

        /// <inheritdoc/>
        public bool IsTestingMode { get; init; }

        /// <inheritdoc/>
        public event EventHandler<CultureInfo>? LoadingStrings;

        /// <inheritdoc/>
        public ILoggerFactory LoggerFactory => this.loggerFactory ??= Microsoft.Extensions.Logging.LoggerFactory.Create(builder =>
        {
            builder.SetMinimumLevel(this.IsDebugMode ? LogLevel.Debug : LogLevel.Information);
            builder.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace);
        });

        /// <inheritdoc/>
        event PropertyChangedEventHandler? INotifyPropertyChanged.PropertyChanged
        {
            add => this.propertyChanged += value;
            remove => this.propertyChanged -= value;
        }

        /// <inheritdoc/>
        public event EventHandler? StringsUpdated;

        /// <inheritdoc/>
        public SynchronizationContext SynchronizationContext => this.synchronizationContext ?? new AvaloniaSynchronizationContext();

        // Token which runs an action once when disposed.
        sealed class Token(Action action) : IDisposable
        {
            Action? action = action;
            public void Dispose() => Interlocked.Exchange(ref this.action, null)?.Invoke();
        }
    }
}

// Stands in for the app framework: the application interface, application objects and guards of the app suite.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Styling;
using Avalonia.Threading;
using CybeLor.Configuration;
using Microsoft.Extensions.Logging;

namespace CybeLor
{
    /// <summary>
    /// Object which belongs to an application.
    /// </summary>
    public abstract class BaseApplicationObject<TApp> where TApp : class, IApplication
    {
        ILogger? logger;

        /// <summary>
        /// Initialize new <see cref="BaseApplicationObject{TApp}"/> instance.
        /// </summary>
        protected BaseApplicationObject(TApp app) => this.Application = app;

        /// <summary>
        /// Application.
        /// </summary>
        public TApp Application { get; }

        /// <summary>
        /// Logger of the object.
        /// </summary>
        protected ILogger Logger => this.logger ??= ((AppSuite.IAppSuiteApplication)this.Application).LoggerFactory.CreateLogger(this.LoggerCategoryName);

        /// <summary>
        /// Category name of <see cref="Logger"/>.
        /// </summary>
        protected virtual string LoggerCategoryName => this.GetType().Name;

        /// <summary>
        /// Throw if the caller is not on the UI thread.
        /// </summary>
        public void VerifyAccess() => Dispatcher.UIThread.VerifyAccess();
    }
}

namespace CybeLor.AppSuite
{
    /// <summary>
    /// Theme mode.
    /// </summary>
    public enum ThemeMode
    {
        /// <summary>Light.</summary>
        Light,
        /// <summary>Dark.</summary>
        Dark,
    }

    /// <summary>
    /// Application of the app suite.
    /// </summary>
    public interface IAppSuiteApplication : IApplication
    {
        /// <summary>
        /// Current application, or null when none runs.
        /// </summary>
        static IAppSuiteApplication? CurrentOrNull => Avalonia.Application.Current as IAppSuiteApplication;

        /// <summary>Add a resource to the application; disposing the token removes it.</summary>
        IDisposable AddCustomResource(Avalonia.Controls.IResourceProvider resource);

        /// <summary>Add a style to the application; disposing the token removes it.</summary>
        IDisposable AddCustomStyle(IStyle style);

        /// <summary>Assembly of the application.</summary>
        Assembly Assembly { get; }

        /// <summary>Settings of the application.</summary>
        Settings Configuration { get; }

        /// <summary>Theme mode in effect.</summary>
        ThemeMode EffectiveThemeMode { get; }

        /// <summary>Find a resource of the given type.</summary>
        T? FindResourceOrDefault<T>(object key, T? defaultValue = default);

        /// <summary>Get string resource formatted with the arguments.</summary>
        string GetFormattedString(string key, params object?[] args);

        /// <summary>Get string resource, or the default value.</summary>
        string GetStringNonNull(string key, string defaultValue = "");

        /// <summary>Whether the application runs in testing mode.</summary>
        bool IsTestingMode { get; }

        /// <summary>Raised when strings of a culture are being loaded.</summary>
        event EventHandler<CultureInfo>? LoadingStrings;

        /// <summary>Logger factory of the application.</summary>
        ILoggerFactory LoggerFactory { get; }

        /// <summary>Raised after the strings have been updated.</summary>
        event EventHandler? StringsUpdated;

        /// <summary>Synchronization context of the UI thread.</summary>
        SynchronizationContext SynchronizationContext { get; }
    }
}

namespace CybeLor.AppSuite.Diagnostics
{
    /// <summary>
    /// Guards of calls.
    /// </summary>
    public static class Guard
    {
        /// <summary>
        /// Throw if the method which calls this one is called from script code, that is code loaded
        /// from memory rather than from an assembly file.
        /// </summary>
        public static void VerifyInternalCall()
        {
            var frames = new StackTrace().GetFrames();
            for (var i = 2; i < frames.Length; ++i)
            {
                var assembly = frames[i].GetMethod()?.Module.Assembly;
                if (assembly is not null && (assembly.IsDynamic || string.IsNullOrEmpty(assembly.Location)))
                    throw new InvalidOperationException("Call from script code is not allowed.");
            }
        }
    }
}

// Stands in for the app framework: common helpers of namespace CybeLor that the scripting module calls.
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Threading;
using Avalonia.Controls;

namespace CybeLor
{
    /// <summary>
    /// Object with a disposal state.
    /// </summary>
    public abstract class BaseDisposable : IDisposable
    {
        volatile bool isDisposed;

        /// <summary>
        /// Check whether the object has been disposed or not.
        /// </summary>
        public bool IsDisposed => this.isDisposed;

        /// <inheritdoc/>
        public void Dispose()
        {
            if (this.isDisposed)
                return;
            this.isDisposed = true;
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release resources.
        /// </summary>
        /// <param name="disposing">True to release managed resources.</param>
        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Throw <see cref="ObjectDisposedException"/> if the object has been disposed.
        /// </summary>
        protected void VerifyDisposed()
        {
            if (this.isDisposed)
                throw new ObjectDisposedException(this.GetType().Name);
        }
    }

    /// <summary>
    /// Disposable object which can create instances sharing its resources.
    /// </summary>
    public interface IShareableDisposable<out T> : IDisposable where T : IShareableDisposable<T>
    {
        /// <summary>
        /// Create a shared instance.
        /// </summary>
        T Share();
    }

    /// <summary>
    /// Application.
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// Current culture of the application.
        /// </summary>
        CultureInfo CultureInfo { get; }

        /// <summary>
        /// Get string resource.
        /// </summary>
        string? GetString(string key, string? defaultValue = null);

        /// <summary>
        /// Get colour of icon which suits the system's notification area.
        /// </summary>
        NotificationIconColor GetNotificationIcon();

        /// <summary>
        /// Whether the application runs in debug mode.
        /// </summary>
        bool IsDebugMode { get; }
    }

    /// <summary>
    /// Colour of notification icon.
    /// </summary>
    public enum NotificationIconColor
    {
        /// <summary>Black icon, for light notification areas.</summary>
        Black,
        /// <summary>White icon, for dark notification areas.</summary>
        White,
    }

    /// <summary>
    /// Marks members which can be used from any thread.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ThreadSafeAttribute : Attribute
    { }

    /// <summary>
    /// Thrown when an internal state is found broken.
    /// </summary>
    public class InternalStateCorruptedException(string message) : Exception(message)
    { }

    /// <summary>
    /// Global functions.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Run the function and return its result.
        /// </summary>
        public static T Run<T>(Func<T> func) => func();
    }

    /// <summary>
    /// Extensions for every object.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Run action on the object and return the object.
        /// </summary>
        public static T Also<T>(this T obj, Action<T> action)
        {
            action(obj);
            return obj;
        }

        /// <summary>
        /// Run function on the object and return its result.
        /// </summary>
        public static R Let<T, R>(this T obj, Func<T, R> func) => func(obj);

        /// <summary>
        /// Run action on the object.
        /// </summary>
        public static void Let<T>(this T obj, Action<T> action) => action(obj);

        /// <summary>
        /// Run function while holding the lock of the object.
        /// </summary>
        public static R Lock<T, R>(this T obj, Func<T, R> func) where T : class
        {
            lock (obj)
                return func(obj);
        }

        /// <summary>
        /// Run function while holding the lock of the object.
        /// </summary>
        public static R Lock<R>(this object obj, Func<R> func)
        {
            lock (obj)
                return func();
        }
    }

    /// <summary>
    /// Extensions for <see cref="string"/>.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Remove the indentation which all non-blank lines share.
        /// </summary>
        public static string TrimIndents(this string s)
        {
            var lines = s.Replace("\r\n", "\n").Split('\n');
            var indent = int.MaxValue;
            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                var count = 0;
                while (count < line.Length && char.IsWhiteSpace(line[count]))
                    ++count;
                indent = Math.Min(indent, count);
            }
            if (indent == int.MaxValue || indent == 0)
                return s;
            var builder = new StringBuilder();
            for (var i = 0; i < lines.Length; ++i)
            {
                if (i > 0)
                    builder.Append('\n');
                builder.Append(lines[i].Length >= indent ? lines[i][indent..] : lines[i].TrimStart());
            }
            return builder.ToString();
        }
    }

    /// <summary>
    /// Variant of Chinese.
    /// </summary>
    public enum ChineseVariant
    {
        /// <summary>Simplified Chinese.</summary>
        Simplified,
        /// <summary>Traditional Chinese.</summary>
        Traditional,
    }

    /// <summary>
    /// Extensions for <see cref="CultureInfo"/>.
    /// </summary>
    public static class CultureInfoExtensions
    {
        extension(CultureInfo cultureInfo)
        {
            /// <summary>
            /// Whether the culture is Chinese.
            /// </summary>
            public bool IsChinese => cultureInfo.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase);

            /// <summary>
            /// Whether the culture is Japanese.
            /// </summary>
            public bool IsJapanese => cultureInfo.Name.StartsWith("ja", StringComparison.OrdinalIgnoreCase);

            /// <summary>
            /// Variant of Chinese of the culture.
            /// </summary>
            public ChineseVariant ChineseVariant => cultureInfo.Name.ToLowerInvariant() switch
            {
                "zh-tw" or "zh-hk" or "zh-mo" => ChineseVariant.Traditional,
                var name when name.StartsWith("zh-hant") => ChineseVariant.Traditional,
                _ => ChineseVariant.Simplified,
            };
        }
    }

    /// <summary>
    /// Extensions for <see cref="Window"/>.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// Activate the window and bring it in front of other windows.
        /// </summary>
        public static void ActivateAndBringToFront(this Window window)
        {
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
        }
    }

    /// <summary>
    /// Extensions for <see cref="IObservable{T}"/>.
    /// </summary>
    public static class ObservableExtensions
    {
        /// <summary>
        /// Subscribe to the observable with an action.
        /// </summary>
        /// <param name="observable">Observable.</param>
        /// <param name="action">Action called for each value.</param>
        /// <param name="ignoreInitialValue">True to skip the value sent while subscribing.</param>
        public static IDisposable Subscribe<T>(this IObservable<T> observable, Action<T> action, bool ignoreInitialValue = false) =>
            observable.Subscribe(new ActionObserver<T>(action, ignoreInitialValue));

        sealed class ActionObserver<T>(Action<T> action, bool ignoreNext) : IObserver<T>
        {
            bool ignoreNext = ignoreNext;
            public void OnCompleted() { }
            public void OnError(Exception error) { }
            public void OnNext(T value)
            {
                if (this.ignoreNext)
                {
                    this.ignoreNext = false;
                    return;
                }
                action(value);
            }
        }
    }
}

namespace CybeLor.Collections
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Extensions for collections.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Add all given elements.
        /// </summary>
        public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> elements)
        {
            foreach (var element in elements)
                collection.Add(element);
        }

        /// <summary>
        /// Check whether the collection is empty.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> elements) => !elements.Any();

        /// <summary>
        /// Check whether the collection is neither null nor empty.
        /// </summary>
        public static bool IsNotEmpty<T>([NotNullWhen(true)] this IEnumerable<T>? elements) => elements != null && elements.Any();

        /// <summary>
        /// Get value of the given type from the dictionary.
        /// </summary>
        public static bool TryGetValue<TKey, TValue, TOut>(this IDictionary<TKey, TValue> dictionary, TKey key, [NotNullWhen(true)] out TOut? value)
        {
            if (dictionary.TryGetValue(key, out var rawValue) && rawValue is TOut outValue)
            {
                value = outValue;
                return true;
            }
            value = default;
            return false;
        }
    }
}

using Avalonia.Data.Converters;
using Avalonia.Media;
using Microsoft.Extensions.Logging;
using System;

namespace CybeLor.AppSuite.Converters;

/// <summary>
/// <see cref="IValueConverter"/> for converting log level to foreground <see cref="IBrush"/> object.
/// </summary>
static class LogLevelBrushConverters
{
    /// <summary>
    /// Convert <see cref="LogLevel"/> to foreground <see cref="IBrush"/> object.
    /// </summary>
    public static readonly IValueConverter Foreground = new FuncValueConverter<LogLevel, IBrush?>(level =>
    {
        // Without a running application there is no resource lookup, so the binding gets no brush.
        if (IAppSuiteApplication.CurrentOrNull is not { } app)
            return null;
        // The key follows the enum name, so LogLevel.Warning looks up "Brush/LogLevel.Warning"; a
        // missing resource gives null.
        return app.FindResourceOrDefault<IBrush>($"Brush/LogLevel.{level}", null);
    });
}

using Avalonia.Data.Converters;
using Avalonia.Media;
using System;

namespace CybeLor.AppSuite.Converters;

/// <summary>
/// Collection of <see cref="IValueConverter"/> for converting <see cref="Scripting.ICompilationResult"/> to some properties.
/// </summary>
public static class ScriptCompilationResultConverters
{
    /// <summary>
    /// Convert <see cref="Scripting.ICompilationResult"/> to foreground <see cref="IImmutableBrush"/>.
    /// </summary>
    public static readonly IValueConverter ToBrush = new ScriptCompilationResultBrushConverter();


    /// <summary>
    /// Convert <see cref="Scripting.ICompilationResult"/> to <see cref="IImage"/>.
    /// </summary>
    public static readonly IValueConverter ToIcon = new ScriptCompilationResultIconConverter();
}

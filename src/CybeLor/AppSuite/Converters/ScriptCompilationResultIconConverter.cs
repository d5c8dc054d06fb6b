/*
 * Maps a script compilation outcome to an icon image from the application resources, for use in
 * bindings. The conversion is a lambda passed to the FuncValueConverter base constructor, so it
 * runs on every conversion and the class keeps no state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;

namespace CybeLor.AppSuite.Converters;

/// <summary>
/// <see cref="IValueConverter"/> for converting <see cref="Scripting.ICompilationResult"/> to icon.
/// </summary>
class ScriptCompilationResultIconConverter : FuncValueConverter<object?, IImage?>
{
    /// <summary>
    /// Initialize new <see cref="ScriptCompilationResultIconConverter"/> instance.
    /// </summary>
    public ScriptCompilationResultIconConverter() : base(value => 
    {
        var resultType = Scripting.CompilationResultType.Success;
        // Both a bare CompilationResultType and an ICompilationResult are handled. Any other
        // value, null included, gives null, so no icon is shown.
        if (value is Scripting.CompilationResultType type)
        {
            resultType = type;
        }
        else if (value is Scripting.ICompilationResult result)
            resultType = result.Type;
        else
            return null;
        // Values other than Failure, Warning and Success pick the Unknown icon key. The 'as' cast
        // makes a resource that is not an IImage come back as null.
        return (resultType switch {
            Scripting.CompilationResultType.Failure => Application.Current.FindResource("Image/Icon.ScriptCompilationResult.Failure"),
            Scripting.CompilationResultType.Warning => Application.Current.FindResource("Image/Icon.ScriptCompilationResult.Warning"),
            Scripting.CompilationResultType.Success => Application.Current.FindResource("Image/Icon.ScriptCompilationResult.Success"),
            _ => Application.Current.FindResource("Image/Icon.ScriptCompilationResult.Unknown"),
        }) as IImage;
    })
    { }
}

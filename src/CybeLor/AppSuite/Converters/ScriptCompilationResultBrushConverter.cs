/*
 * Maps a script compilation outcome to a foreground brush from the application resources, for use
 * in bindings. The whole conversion is a lambda passed to the FuncValueConverter base constructor,
 * so it runs on every conversion and the class adds no state. The icon converter follows the same
 * steps with image resource keys.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;

namespace CybeLor.AppSuite.Converters;

/// <summary>
/// <see cref="IValueConverter"/> for converting <see cref="Scripting.ICompilationResult"/> to foreground brush.
/// </summary>
class ScriptCompilationResultBrushConverter : FuncValueConverter<object?, IBrush?>
{
    /// <summary>
    /// Initialize new <see cref="ScriptCompilationResultBrushConverter"/> instance.
    /// </summary>
    public ScriptCompilationResultBrushConverter() : base(value => 
    {
        var resultType = Scripting.CompilationResultType.Success;
        // Accepts either a bare CompilationResultType or an ICompilationResult, whose Type is
        // read. Any other value, null included, returns null, so the binding gets no brush.
        if (value is Scripting.CompilationResultType type)
        {
            resultType = type;
        }
        else if (value is Scripting.ICompilationResult result)
            resultType = result.Type;
        else
            return null;
        // Any enum value other than the three named ones maps to the Unknown key. The lookup is
        // cast with 'as', so a resource that is not an IBrush gives null instead of throwing.
        return (resultType switch {
            Scripting.CompilationResultType.Failure => Application.Current.FindResource("Brush/ScriptCompilationResult.Failure"),
            Scripting.CompilationResultType.Warning => Application.Current.FindResource("Brush/ScriptCompilationResult.Warning"),
            Scripting.CompilationResultType.Success => Application.Current.FindResource("Brush/ScriptCompilationResult.Success"),
            _ => Application.Current.FindResource("Brush/ScriptCompilationResult.Unknown"),
        }) as IBrush;
    })
    { }
}

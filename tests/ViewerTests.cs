/*
 * Checks the compilation results viewer tied to a script editor, plus the converters for result
 * text, brushes and icons. Show places an editor holding two results beside a viewer in a shown
 * window, runs pending UI jobs, and returns the controls along with the viewer's inner list box.
 */
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using CybeLor.AppSuite.Controls;
using CybeLor.AppSuite.Converters;
using Xunit;

namespace CybeLor.AppSuite.Scripting.Tests;

public class ViewerTests
{
    static readonly ICompilationResult First = new CompilationResult(CompilationResultType.Error, "first", 1, 0, 1, 3);
    static readonly ICompilationResult Second = new CompilationResult(CompilationResultType.Warning, "second", 2, 4, 2, 7);

    static (ScriptEditor, ScriptCompilationResultsViewer, ListBox, Window) Show()
    {
        _ = TestApp.Manager;
        var editor = new ScriptEditor { Text = "abc\nvar xyz = 1;" };
        editor.ScriptCompilationResults.Add(First);
        editor.ScriptCompilationResults.Add(Second);
        var viewer = new ScriptCompilationResultsViewer { ScriptEditor = editor };
        var window = new Window { Content = new StackPanel { Children = { editor, viewer } } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return (editor, viewer, viewer.FindControl<ListBox>("compilationResultListBox")!, window);
    }

    [AvaloniaFact]
    public void Viewer_ListsEditorResults_UnlessExplicitListIsSet()
    {
        var (_, viewer, listBox, window) = Show();
        // The list shows the editor's results until the viewer gets a list of its own. Setting
        // that list back to null returns the view to the editor's two results.
        Assert.Equal(new[] { First, Second }, listBox.ItemsSource!.Cast<ICompilationResult>());
        viewer.ScriptCompilationResults = [Second];
        Assert.Equal(new[] { Second }, listBox.ItemsSource!.Cast<ICompilationResult>());
        viewer.ScriptCompilationResults = null;
        Assert.Equal(2, listBox.ItemsSource!.Cast<object>().Count());
        window.Close();
    }

    [AvaloniaFact]
    public void ChoosingEntry_SelectsItsSpanInEditor()
    {
        var (editor, _, listBox, window) = Show();
        listBox.SelectedItem = Second;
        Dispatcher.UIThread.RunJobs();
        Assert.Equal((8, 11, "xyz"), (editor.SelectionStart, editor.SelectionEnd, editor.SelectedText));
        Assert.Null(listBox.SelectedItem);
        window.Close();
    }

    [AvaloniaFact]
    public async Task CopyCommand_PutsSelectedEntryTextOnClipboard()
    {
        var (_, viewer, listBox, window) = Show();
        listBox.ContextMenu!.Open(listBox);
        listBox.SelectedItem = Second;
        viewer.CopyCompilationResultCommand.Execute(null);
        // The copied text is the message followed by the line and column, in the "{0} ({1}, {2})"
        // format.
        Assert.Equal("second (2, 4)", await window.Clipboard!.GetTextAsync());
        window.Close();
    }

    [AvaloniaFact]
    public void ResultText_HasThreeForms_InTheAppCulture()
    {
        _ = TestApp.Manager;
        string? Text(ICompilationResult result) => (string?)ScriptCompilationResultsViewer.ResultTextConverter.Convert(result, typeof(string), null, CultureInfo.InvariantCulture);
        // A line of -1 leaves only the message, a column of -1 adds only the line, and having both
        // gives the line and column.
        Assert.Equal("m", Text(new CompilationResult(CompilationResultType.Error, "m", -1, -1)));
        Assert.Equal("m (3)", Text(new CompilationResult(CompilationResultType.Error, "m", 3, -1)));
        Assert.Equal("m (3, 5)", Text(new CompilationResult(CompilationResultType.Error, "m", 3, 5)));
        // The culture is put back to en-US in finally, since the same app serves the later tests.
        TestApp.App.CultureInfo = new CultureInfo("ja-JP");
        try
        {
            Assert.Equal("コピー", TestApp.App.GetString("ScriptCompilationResultsViewer.Copy"));
        }
        finally
        {
            TestApp.App.CultureInfo = new CultureInfo("en-US");
        }
        Assert.Equal("Copy", TestApp.App.GetString("ScriptCompilationResultsViewer.Copy"));
    }

    [AvaloniaFact]
    public void ThemeChange_SwapsBrushes()
    {
        _ = TestApp.Manager;
        IBrush? Brush() => (IBrush?)ScriptCompilationResultConverters.ToBrush.Convert(Second, typeof(IBrush), null, CultureInfo.InvariantCulture);
        Assert.NotNull(ScriptCompilationResultConverters.ToIcon.Convert(Second, typeof(IImage), null, CultureInfo.InvariantCulture));
        // The brush is read under Light and then Dark, and the two must differ in colour. Light is
        // set again afterwards so later tests see it.
        TestApp.App.RequestedThemeVariant = ThemeVariant.Light;
        var light = Brush();
        TestApp.App.RequestedThemeVariant = ThemeVariant.Dark;
        var dark = Brush();
        TestApp.App.RequestedThemeVariant = ThemeVariant.Light;
        Assert.NotNull(light);
        Assert.NotEqual(((ISolidColorBrush)light!).Color, ((ISolidColorBrush)dark!).Color);
        // The log-level converter must hand back the very resource brush, as Assert.Same checks
        // instance identity.
        Assert.Same(LogLevelBrushConverters.Foreground.Convert(Microsoft.Extensions.Logging.LogLevel.Warning, typeof(IBrush), null, CultureInfo.InvariantCulture), TestApp.App.FindResourceOrDefault<IBrush>("Brush/LogLevel.Warning"));
    }
}

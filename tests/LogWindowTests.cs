/*
 * Checks the script log window of a manager. A warning entry must show as a text line in the
 * warning brush, and opening the window again reuses it until it is closed. The window is read
 * from the manager's private logWindow field by reflection.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.Logging;
using Xunit;

namespace CybeLor.AppSuite.Scripting.Tests;

public class LogWindowTests
{
    static Window? OpenedWindow(ScriptManagerImpl manager) =>
        (Window?)typeof(ScriptManagerImpl).GetField("logWindow", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(manager);

    [AvaloniaFact]
    public async Task LogWindow_ShowsColouredLines_AndIsReusedUntilClosed()
    {
        // A manager of its own, so that the window lists only this test's entry.
        var manager = new ScriptManagerImpl(TestApp.App);
        manager.CreateScriptLogger("window").LogWarning("shown");
        manager.OpenLogWindow();
        var window = OpenedWindow(manager)!;
        TextBlock? line = null;
        // Polls up to 50 times, 50 ms apart (about 2.5 s), running queued UI jobs and layout until
        // the entry's line appears.
        for (var i = 0; i < 50 && line is null; ++i)
        {
            await Task.Delay(50);
            Dispatcher.UIThread.RunJobs();
            window.UpdateLayout();
            line = window.GetVisualDescendants().OfType<TextBlock>().LastOrDefault(it => it.Text?.EndsWith("window: shown") == true);
        }
        Assert.NotNull(line);
        Assert.Same(TestApp.App.FindResourceOrDefault<IBrush>("Brush/LogLevel.Warning"), line!.Foreground);

        manager.OpenLogWindow();
        Assert.Same(window, OpenedWindow(manager));
        // Closing must clear the field, so that the next open builds a new window.
        window.Close();
        Assert.Null(OpenedWindow(manager));
        manager.OpenLogWindow();
        var newWindow = OpenedWindow(manager);
        Assert.NotNull(newWindow);
        Assert.NotSame(window, newWindow);
        newWindow!.Close();
    }
}

/*
 * Checks that initializing the shared manager binds it to the app and adds its strings and
 * brushes, including the position format used for compilation results.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Xunit;

namespace CybeLor.AppSuite.Scripting.Tests;

public class ManagerTests
{
    [AvaloniaFact]
    public void InitializeAsync_AddsStringsAndBrushes()
    {
        var m = TestApp.Manager;
        Assert.Same(m.Application, TestApp.App);
        Assert.NotNull(TestApp.App.GetString("Script.Error.Format3"));
        Assert.Equal("{0} ({1}, {2})", TestApp.App.GetString("ScriptCompilationResult.PositionLineColumn"));
        Assert.NotNull(TestApp.App.FindResourceOrDefault<IBrush>("Brush/ScriptCompilationResult.Warning"));
    }
}

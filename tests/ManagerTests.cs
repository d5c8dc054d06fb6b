using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Xunit;

namespace CybeLor.AppSuite.Scripting.Tests;

public class ManagerTests
{
    [AvaloniaFact]
    public void InitializeAsync_AddsStringsAndBrushes()
    {
        _ = TestApp.Manager;
        Assert.Equal("{0} ({1}, {2})", TestApp.App.GetString("ScriptCompilationResult.PositionLineColumn"));
        Assert.NotNull(TestApp.App.FindResourceOrDefault<IBrush>("Brush/ScriptCompilationResult.Warning"));
    }
}

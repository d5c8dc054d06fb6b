/*
 * Checks C# scripts made by the shared manager from end to end. It covers running with a mock
 * context, where compile and runtime errors land in the user's own source, imported types, shared
 * copies, result conversion, and the per-thread guard of AspHelper.
 */
using Avalonia.Headless.XUnit;
using CybeLor.AppSuite.Scripting.Testing;
using Xunit;

namespace CybeLor.AppSuite.Scripting.Tests;

public class CSharpScriptTests
{
    static ScriptOptions ImportingMockType => new() { ImportedTypes = new HashSet<Type> { typeof(MockClrType) } };

    /// <summary>
    /// Builds a script and a fresh MockContext and runs it without cancellation. It returns both,
    /// so a test can check the script's results and what the script wrote into the context.
    /// </summary>
    static async Task<(IScript, MockContext)> RunAsync(string source, ScriptOptions options = default)
    {
        var script = TestApp.Manager.CreateScript(ScriptLanguage.CSharp, source, options);
        var context = new MockContext(TestApp.App);
        await script.RunAsync(context, CancellationToken.None);
        return (script, context);
    }

    [AvaloniaFact]
    public async Task Run_ReturnsValueAndSeesContext()
    {
        // Stores 2 in the context data, logs once and returns 2 * 21 = 42. The log call is what
        // should set IsLoggerAccessed.
        var script = TestApp.Manager.CreateScript(ScriptLanguage.CSharp, "Context.Data[\"x\"] = 2;\nLogInfo(\"half\");\nreturn (int)Context.Data[\"x\"] * 21;", default);
        var context = new MockContext(TestApp.App);
        Assert.Equal(42, await script.RunAsync(context, CancellationToken.None));
        Assert.True(context.IsLoggerAccessed);
    }

    [AvaloniaFact]
    public async Task Compile_PlacesErrorOnUserLine_AfterImportLines()
    {
        var script = TestApp.Manager.CreateScript(ScriptLanguage.CSharp, "var ok = 1;\nint x = \"a\";", ImportingMockType);
        Assert.False(await script.CompileAsync(CancellationToken.None));
        var error = Assert.Single(script.CompilationResults);
        Assert.Equal((CompilationResultType.Error, 2, 8), (error.Type, error.StartLine, error.StartColumn));
        Assert.True(script.HasCompilationError);
    }

    [AvaloniaFact]
    public async Task Compile_WarningStillRuns()
    {
        // The #warning directive gives a single warning but no error, so the script still runs and
        // returns 1.
        var (script, _) = await RunAsync("#warning careful\nreturn 1;");
        Assert.Equal(CompilationResultType.Warning, Assert.Single(script.CompilationResults).Type);
        Assert.Equal(1, await script.RunAsync(new MockContext(TestApp.App), CancellationToken.None));
    }

    [AvaloniaFact]
    public async Task Run_ErrorCarriesUserLine()
    {
        var script = TestApp.Manager.CreateScript(ScriptLanguage.CSharp, "var a = new int[1];\nreturn a[5];", ImportingMockType);
        var ex = await Assert.ThrowsAsync<ScriptException>(() => script.RunAsync(new MockContext(TestApp.App), CancellationToken.None));
        Assert.Equal(2, ex.Line);
        Assert.True(script.HasRuntimeError);
    }

    [AvaloniaFact]
    public async Task ImportedTypes_AreUsableBySimpleName()
    {
        var (_, context) = await RunAsync("Context.Data[\"r\"] = new MockClrType().TestMethod();", ImportingMockType);
        Assert.Equal(true, context.Data["r"]);
    }

    [AvaloniaFact]
    public async Task Share_RunsOnItsOwn()
    {
        var script = TestApp.Manager.CreateScript(ScriptLanguage.CSharp, "return 6 * 7;", default);
        Assert.True(await script.CompileAsync(CancellationToken.None));
        // The copy is run after the original is disposed, so it must not depend on the original.
        using var copy = script.Share();
        script.Dispose();
        Assert.Equal(42, await copy.RunAsync(new MockContext(TestApp.App), CancellationToken.None));
    }

    [AvaloniaFact]
    public async Task RunAsync_ConvertsResultToAskedNumberType()
    {
        // The string "7" must be converted to int 7, and int 3 to double 3.0.
        var script = TestApp.Manager.CreateScript(ScriptLanguage.CSharp, "return \"7\";", default);
        Assert.Equal(7, await script.RunAsync<int>(new MockContext(TestApp.App), CancellationToken.None));
        var doubleScript = TestApp.Manager.CreateScript(ScriptLanguage.CSharp, "return 3;", default);
        Assert.Equal(3.0, await doubleScript.RunAsync<double>(new MockContext(TestApp.App), CancellationToken.None));
    }

    [Fact]
    public void Guard_RefusesToEndContextItDidNotBegin()
    {
        // Ending before any begin fails. After a begin, an end on another thread fails, and only
        // the thread that began the context can end it.
        AspHelper.Prepare();
        Assert.False(AspHelper.TryEndScriptContext());
        Assert.True(AspHelper.TryBeginScriptContext());
        var endedOnOtherThread = true;
        var thread = new Thread(() => endedOnOtherThread = AspHelper.TryEndScriptContext());
        thread.Start();
        thread.Join();
        Assert.False(endedOnOtherThread);
        Assert.True(AspHelper.TryEndScriptContext());
    }
}

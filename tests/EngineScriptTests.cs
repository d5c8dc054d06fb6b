/*
 * Runs the C# tests' checks against the Python and JavaScript engines: syntax error placement,
 * runtime errors as ScriptException, and shared copies. It also checks JavaScript's camel-case
 * view of the context and its handling of cancellation. The private ConvertToCamelCase is reached
 * by reflection, and ArrayWrapper is driven in a bare Jint engine to pin down its index rules.
 */
using System.Reflection;
using App.Scripting;
using Avalonia.Headless.XUnit;
using CybeLor.AppSuite.Scripting.Testing;
using Jint;
using Jint.Native;
using Xunit;

namespace CybeLor.AppSuite.Scripting.Tests;

public class EngineScriptTests
{
    static IScript Create(ScriptLanguage language, string source) => TestApp.Manager.CreateScript(language, source, default);

    [AvaloniaTheory]
    [InlineData(ScriptLanguage.Python3, "x = )", 1, 0)]
    [InlineData(ScriptLanguage.JavaScript, "var a = 1;\nvar x = ;", 2, 8)]
    public async Task Compile_PlacesSyntaxErrorOnUserLine(ScriptLanguage language, string source, int line, int column)
    {
        var script = Create(language, source);
        Assert.False(await script.CompileAsync(CancellationToken.None));
        var error = Assert.Single(script.CompilationResults);
        Assert.Equal((CompilationResultType.Error, line, column), (error.Type, error.StartLine, error.StartColumn));
    }

    [AvaloniaTheory]
    [InlineData(ScriptLanguage.Python3, "a = 1\n1/0", -1)]
    [InlineData(ScriptLanguage.JavaScript, "var a = 1;\nnull.x;", 2)]
    public async Task Run_ErrorComesBackAsScriptException(ScriptLanguage language, string source, int line)
    {
        var script = Create(language, source);
        var ex = await Assert.ThrowsAsync<ScriptException>(() => script.RunAsync(new MockContext(TestApp.App), CancellationToken.None));
        Assert.Equal(line, ex.Line);
        Assert.True(script.HasRuntimeError);
    }

    [AvaloniaTheory]
    [InlineData(ScriptLanguage.Python3, "import System\nx = System.Math.Max(1, 2)")]
    [InlineData(ScriptLanguage.JavaScript, "var sum = 0;\nfor (var i = 1; i <= 10; i++)\n  sum += i;")]
    public async Task Share_RunsPlainCode(ScriptLanguage language, string source)
    {
        var script = Create(language, source);
        Assert.True(await script.CompileAsync(CancellationToken.None));
        using var copy = script.Share();
        await copy.RunAsync(new MockContext(TestApp.App), CancellationToken.None);
        Assert.False(copy.HasRuntimeError);
    }

    [AvaloniaFact]
    public async Task JavaScript_SeesContextByCamelCaseNames_AndHonoursCancellation()
    {
        var context = new MockContext(TestApp.App);
        // The script reaches Data and GetString through the names data and getString. The key is
        // absent, so the fallback value is what gets stored.
        await Create(ScriptLanguage.JavaScript, "Context.data['k'] = Context.getString('missing', 'fallback');").RunAsync(context, CancellationToken.None);
        Assert.Equal("fallback", context.Data["k"]);
        // The token cancels after 300 ms, and the endless loop must then end with
        // OperationCanceledException or a type derived from it.
        using var cts = new CancellationTokenSource(300);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Create(ScriptLanguage.JavaScript, "while (true) {}").RunAsync(context, cts.Token));
    }

    /// <summary>
    /// The data expects a leading run of capitals and digits to be lowered, except for a capital
    /// that starts the next word. So IOStream gives ioStream, and an all-capital name is lowered
    /// entirely.
    /// </summary>
    [Theory]
    [InlineData("IOStream", "ioStream")]
    [InlineData("UTF8Encoding", "utf8Encoding")]
    [InlineData("URL", "url")]
    [InlineData("Name", "name")]
    public void ConvertToCamelCase_LowersLeadingCapitals(string name, string expected)
    {
        // The method is private and static, so it is found by reflection and invoked with no
        // instance.
        var method = typeof(JintScript).GetMethod("ConvertToCamelCase", BindingFlags.NonPublic | BindingFlags.Static)!;
        Assert.Equal(expected, method.Invoke(null, [name]));
    }

    [Fact]
    public void ArrayWrapper_FollowsIndexRules()
    {
        var array = new int[] { 1, 2, 3 };
        var engine = new Engine();
        engine.SetValue("a", new ArrayWrapper(engine, array));
        // Reading past the end gives undefined, and so does "01", which is not written as a plain
        // index. The key "1" reads element 1.
        Assert.Equal(JsValue.Undefined, engine.Evaluate("a[5]"));
        Assert.Equal(JsValue.Undefined, engine.Evaluate("a['01']"));
        Assert.Equal(2, engine.Evaluate("a['1']").AsNumber());
        // The writes to index 5 and to "02" are ignored, and 7.0 is stored as int 7, leaving {7,
        // 2, 3}. A string that is not a number cannot be converted and throws FormatException.
        engine.Execute("a[5] = 9; a['02'] = 9; a[0] = 7.0;");
        Assert.Equal(new[] { 7, 2, 3 }, array);
        Assert.Throws<FormatException>(() => engine.Execute("a[1] = 'x';"));
    }
}

/*
 * Starts an Avalonia application in one of two modes. With --test it runs the self-tests and exits
 * with 1 if any failed. Otherwise it shows one script file in an editor window, compiles and runs
 * it, and prints the diagnostics, the result and the script's JSON form. Outside test mode,
 * args[0] names the language and args[1] the file. The application loop runs until the token
 * source is cancelled, either when the tests finish or when the window closes.
 */
using System.Text;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using CybeLor.AppSuite;
using CybeLor.AppSuite.Controls;
using CybeLor.AppSuite.Scripting;
using CybeLor.AppSuite.Testing;
using Example;

// Usage: Example <language> <file>   or   Example --test
var isTesting = args.Contains("--test");
AppBuilder.Configure(() => new AppSuiteApplication { IsDebugMode = isTesting, IsTestingMode = isTesting })
    .UsePlatformDetect()
    .Start((app, _) =>
    {
        var host = (AppSuiteApplication)app;
        var manager = new ScriptManagerImpl(host);
        var exitCode = 0;
        var cts = new CancellationTokenSource();
        Dispatcher.UIThread.Post(async () =>
        {
            await manager.InitializeAsync();
            if (isTesting)
            {
                var results = await TestManager.Default.RunTestsAsync(host, result =>
                    Console.WriteLine($"{result.TestName} [{result.Subject}]: {(result.Passed ? "passed" : "failed: " + result.Error!.Message.ReplaceLineEndings(" "))}"), CancellationToken.None);
                // All returns true on an empty list, so a run with no tests at all still exits
                // with 0.
                exitCode = results.All(it => it.Passed) ? 0 : 1;
                cts.Cancel();
                return;
            }
            var text = File.ReadAllText(args[1]);
            var window = CreateWindow(manager, text, out var editor);
            window.Closed += (_, _) => cts.Cancel();
            window.Show();
            // Parsing ignores case, so "python" resolves to the alias Python, which has the value
            // of Python3, while an unknown name makes Enum.Parse throw.
            await CompileAndRunAsync(manager, Enum.Parse<ScriptLanguage>(args[0], true), args[1], text, editor);
        });
        app.Run(cts.Token);
        // Reached only after app.Run returns on cancellation, so exitCode already holds the test
        // outcome when the process exits.
        Environment.Exit(exitCode);
    }, args);

// Window with the editor, the results viewer and the log button.
static Window CreateWindow(ScriptManagerImpl manager, string source, out ScriptEditor editor)
{
    editor = new ScriptEditor { Text = source, FontFamily = "monospace" };
    var logButton = new Button { Content = "Script log" };
    logButton.Click += (_, _) => manager.OpenLogWindow();
    var viewer = new ScriptCompilationResultsViewer { ScriptEditor = editor, Height = 160 };
    var panel = new DockPanel();
    DockPanel.SetDock(logButton, Dock.Top);
    DockPanel.SetDock(viewer, Dock.Bottom);
    panel.Children.Add(logButton);
    panel.Children.Add(viewer);
    panel.Children.Add(editor);
    return new Window { Title = "Script example", Width = 800, Height = 600, Content = panel };
}

// Compile and run the script, showing and printing what happens.
static async Task CompileAndRunAsync(ScriptManagerImpl manager, ScriptLanguage language, string path, string text, ScriptEditor editor)
{
    IScript script;
    try
    {
        // A path ending in .json, in any letter case, is loaded as a saved script, so the language
        // argument applies only to other files. Any load or JSON parse error is printed and ends
        // the method before compiling.
        script = path.EndsWith(".json", StringComparison.OrdinalIgnoreCase)
            ? manager.LoadScript(JsonDocument.Parse(text).RootElement, default)
            : manager.CreateScript(language, text, default);
    }
    catch (Exception ex)
    {
        Console.WriteLine($"Load error: {ex.Message}");
        return;
    }
    // The success flag is ignored: diagnostics go both to the editor's collection, which the
    // viewer follows, and to the console, and the script is run regardless.
    await script.CompileAsync(CancellationToken.None);
    foreach (var result in script.CompilationResults)
    {
        editor.ScriptCompilationResults.Add(result);
        Console.WriteLine($"{result.Type} ({result.StartLine}, {result.StartColumn}): {result.Message}");
    }
    try
    {
        var value = await script.RunAsync(new ExampleContext(manager.CreateScriptLogger("Example")), CancellationToken.None);
        Console.WriteLine($"Result: {value ?? "(none)"}");
    }
    catch (ScriptException ex)
    {
        Console.WriteLine($"Run error (line {ex.Line}, column {ex.Column}): {ex.Message}");
    }
    // The writer's using block disposes and flushes it before ToArray, so the printed JSON is
    // complete.
    using var stream = new MemoryStream();
    using (var writer = new Utf8JsonWriter(stream))
        manager.SaveScript(script, writer);
    Console.WriteLine(Encoding.UTF8.GetString(stream.ToArray()));
}

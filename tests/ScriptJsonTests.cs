/*
 * Round-trips scripts through the manager's JSON save and load. Save writes with a Utf8JsonWriter
 * into memory and returns the text, and Load parses the text and hands its root element to the
 * manager.
 */
using System.Text;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Xunit;

namespace CybeLor.AppSuite.Scripting.Tests;

public class ScriptJsonTests
{
    static string Save(IScript script)
    {
        using var stream = new MemoryStream();
        // The writer is disposed before the stream is read, which flushes anything it buffered
        // into the stream.
        using (var writer = new Utf8JsonWriter(stream))
            TestApp.Manager.SaveScript(script, writer);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    static IScript Load(string json) => TestApp.Manager.LoadScript(JsonDocument.Parse(json).RootElement, default);

    [AvaloniaTheory]
    [InlineData(ScriptLanguage.Python3, "x = 1", "python")]
    [InlineData(ScriptLanguage.JavaScript, "var x = 1;", "javascript")]
    [InlineData(ScriptLanguage.CSharp, "return 1;", "sharpscript")]
    [InlineData(ScriptLanguage.Python2, "x = 1", "Python2")]
    public void SaveAndLoad_RoundTripsLanguageAndSource(ScriptLanguage language, string source, string name)
    {
        // Each language is saved under the name given in the data, and saving the loaded script
        // again must give the same JSON.
        var json = Save(TestApp.Manager.CreateScript(language, source, default));
        Assert.Contains($"\"Language\":\"{name}\"", json);
        var loaded = Load(json);
        Assert.Equal((language, source, false), (loaded.Language, loaded.Source, loaded.IsTemplate));
        Assert.Equal(json, Save(loaded));
    }

    [AvaloniaFact]
    public async Task TemplateScript_SurvivesSaveAndLoad_AndRuns()
    {
        var loaded = Load(Save(TestApp.Manager.CreateTemplateScript(ScriptLanguage.CSharp, "return 6 * 7;", default)));
        Assert.True(loaded.IsTemplate);
        Assert.Equal(42, await loaded.RunAsync(new Testing.MockContext(TestApp.App), CancellationToken.None));
    }

    [AvaloniaFact]
    public async Task MissingOrBlankSource_GivesEmptyScript()
    {
        // This JSON asks for a template but gives no source. Like the whitespace-only C# source,
        // it must load as an empty script that compiles, returns null and is not a template.
        var loaded = Load("{\"Language\":\"javascript\",\"IsTemplate\":true}");
        var created = TestApp.Manager.CreateScript(ScriptLanguage.CSharp, " \n ", default);
        foreach (var script in new[] { loaded, created })
        {
            Assert.True(script.IsEmpty);
            Assert.Empty(script.CompilationResults);
            Assert.True(await script.CompileAsync(CancellationToken.None));
            Assert.Null(await script.RunAsync(new Testing.MockContext(TestApp.App), CancellationToken.None));
        }
        Assert.Equal((ScriptLanguage.JavaScript, false), (loaded.Language, loaded.IsTemplate));
        // Saving the empty script writes only the language.
        Assert.Equal("{\"Language\":\"javascript\"}", Save(loaded));
    }

    /// <summary>
    /// A JSON array in place of an object must be rejected with JsonException.
    /// </summary>
    [AvaloniaFact]
    public void Load_RefusesNonObjectJson() =>
        Assert.Throws<JsonException>(() => Load("[1, 2]"));
}

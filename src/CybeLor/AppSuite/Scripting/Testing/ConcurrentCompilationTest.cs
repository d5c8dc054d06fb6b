/*
 * Self-test that makes eight more scripts from the language, source and options of the script the
 * base class created. It compiles them all at the same time, then runs each in turn against a
 * fresh MockContext and checks the stored sum of 1 to 10. The finally block disposes these extra
 * scripts, while the base class disposes its own.
 */
using NUnit.Framework;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CybeLor.AppSuite.Scripting.Testing;

/// <summary>
/// Self-test that several scripts of the same source compile at the same time and each runs.
/// </summary>
class ConcurrentCompilationTest(IAppSuiteApplication app) : BaseScriptTest(app, "ConcurrentCompilation")
{
	// Number of scripts compiled at the same time.
	const int ScriptCount = 8;

	// Create script.
	protected override IScript OnCreateScript(ScriptLanguage language) =>
		ScriptManager.Default.CreateScript(language, language switch
		{
			ScriptLanguage.CSharp => "var sum = 0;\nfor (var i = 1; i <= 10; ++i)\n\tsum += i;\nContext.Data[\"Sum\"] = sum;",
			ScriptLanguage.Python => "Context.Data[\"Sum\"] = sum(range(1, 11))",
			ScriptLanguage.JavaScript => "let sum = 0;\nfor (let i = 1; i <= 10; ++i)\n\tsum += i;\nContext.data[\"Sum\"] = sum;",
			_ => throw new NotImplementedException($"Unsupported language: {language}.")
		}, default);

	// Run script.
	protected override async Task OnRunScriptAsync(IScript script, CancellationToken cancellationToken)
	{
		var scripts = Enumerable.Range(0, ScriptCount).Select(_ => ScriptManager.Default.CreateScript(script.Language, script.Source!, script.Options)).ToArray();
		try
		{
			// Every CompileAsync call starts before WhenAll is awaited, so the compilations
			// overlap, and Is.All.True then requires every flag to be true.
			var compiled = await Task.WhenAll(scripts.Select(it => it.CompileAsync(cancellationToken)));
			Assert.That(compiled, Is.All.True, "Concurrent compilation failed.");
			foreach (var it in scripts)
			{
				var context = new MockContext(this.Application);
				await it.RunAsync(context, cancellationToken);
				// The value is converted rather than compared directly, because its numeric type
				// is whatever the script's language stored.
				Assert.That(Convert.ToInt32(context.Data["Sum"]), Is.EqualTo(55));
			}
		}
		finally
		{
			foreach (var it in scripts)
				it.Dispose();
		}
	}
}

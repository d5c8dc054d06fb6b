using NUnit.Framework;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CybeLor.AppSuite.Scripting.Testing;

/// <summary>
/// Self-test that shared copies of one compiled script run at the same time, each with its own context.
/// </summary>
class ConcurrentExecutionTest(IAppSuiteApplication app) : BaseScriptTest(app, "ConcurrentExecution")
{
	// Number of runs at the same time.
	const int RunCount = 8;

	// Create script.
	protected override IScript OnCreateScript(ScriptLanguage language) =>
		ScriptManager.Default.CreateScript(language, language switch
		{
			ScriptLanguage.CSharp => "Thread.Sleep(100);\nContext.Data[\"Output\"] = (int)Context.Data[\"Input\"] * 2;",
			ScriptLanguage.Python => "import time\ntime.sleep(0.1)\nContext.Data[\"Output\"] = Context.Data[\"Input\"] * 2",
			ScriptLanguage.JavaScript => "Context.data[\"Output\"] = Context.data[\"Input\"] * 2;",
			_ => throw new NotImplementedException($"Unsupported language: {language}.")
		}, default);

	// Run script.
	protected override async Task OnRunScriptAsync(IScript script, CancellationToken cancellationToken)
	{
		var contexts = Enumerable.Range(0, RunCount).Select(i => new MockContext(this.Application).Also(it => it.Data["Input"] = i)).ToArray();
		await Task.WhenAll(contexts.Select(async context =>
		{
			using var copy = script.Share();
			await copy.RunAsync(context, cancellationToken);
		}));
		for (var i = 0; i < RunCount; ++i)
			Assert.That(Convert.ToInt32(contexts[i].Data["Output"]), Is.EqualTo(i * 2), $"Unexpected output of run {i}.");
	}
}

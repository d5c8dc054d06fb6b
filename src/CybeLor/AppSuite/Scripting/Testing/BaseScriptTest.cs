using CybeLor.AppSuite.Testing;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CybeLor.AppSuite.Scripting.Testing;

/// <summary>
/// Base of script tests: runs the test once per supported language and reports each outcome.
/// </summary>
abstract class BaseScriptTest : TestCase
{
	// Supported languages with the names outcomes are reported under.
	static readonly (ScriptLanguage, string)[] Languages =
	[
		(ScriptLanguage.Python3, "Python3"),
		(ScriptLanguage.JavaScript, "JavaScript"),
		(ScriptLanguage.CSharp, "CSharp"),
	];


	/// <summary>
	/// Initialize new <see cref="BaseScriptTest"/> instance.
	/// </summary>
	protected BaseScriptTest(IAppSuiteApplication app, string name) : base(app, name)
	{ }


	/// <summary>
	/// Create script of given language.
	/// </summary>
	protected abstract IScript OnCreateScript(ScriptLanguage language);


	/// <inheritdoc/>
	protected override async Task OnRunAsync(CancellationToken cancellationToken)
	{
		foreach (var (language, name) in Languages)
		{
			try
			{
				using var script = this.OnCreateScript(language);
				if (!await script.CompileAsync(cancellationToken))
					throw new InvalidOperationException($"Compilation failed: {script.CompilationResults.FirstOrDefault()?.Message}");
				await this.OnRunScriptAsync(script, cancellationToken);
				this.ReportResult(name, null);
			}
			catch (Exception ex)
			{
				this.ReportResult(name, ex);
			}
		}
	}


	/// <summary>
	/// Run the compiled script and check its outcome.
	/// </summary>
	protected abstract Task OnRunScriptAsync(IScript script, CancellationToken cancellationToken);
}

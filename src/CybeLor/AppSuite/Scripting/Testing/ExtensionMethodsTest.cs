using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CybeLor.AppSuite.Scripting.Testing;

/// <summary>
/// Extension methods given to scripts by <see cref="ExtensionMethodsTest"/>.
/// </summary>
public static class MockContextExtensions
{
	/// <summary>
	/// Store value in data of context.
	/// </summary>
	public static void SetTestValue(this IContext context, string key, object? value) => context.Data[key] = value;
}

/// <summary>
/// Self-test that scripts call extension methods of the types in <see cref="ScriptOptions.ExtensionTypes"/>.
/// </summary>
class ExtensionMethodsTest(IAppSuiteApplication app) : BaseScriptTest(app, "ExtensionMethods")
{
	// Create script.
	protected override IScript OnCreateScript(ScriptLanguage language) =>
		ScriptManager.Default.CreateScript(language, language switch
		{
			ScriptLanguage.CSharp => "Context.SetTestValue(\"Result\", \"extended\");",
			ScriptLanguage.Python => "Context.SetTestValue(\"Result\", \"extended\")",
			ScriptLanguage.JavaScript => "Context.setTestValue(\"Result\", \"extended\");",
			_ => throw new NotImplementedException($"Unsupported language: {language}.")
		}, new ScriptOptions { ExtensionTypes = new HashSet<Type> { typeof(MockContextExtensions) } });

	// Run script.
	protected override async Task OnRunScriptAsync(IScript script, CancellationToken cancellationToken)
	{
		var context = new MockContext(this.Application);
		await script.RunAsync(context, cancellationToken);
		Assert.That(context.Data["Result"], Is.EqualTo("extended"));
	}
}

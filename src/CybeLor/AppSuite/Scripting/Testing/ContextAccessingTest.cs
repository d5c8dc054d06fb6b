/*
 * Runs a three-step script in each language against a TestContext: the script calls TestMethod,
 * stores the result in TestProperty, then shows that value in a message dialog. The test then
 * reads both effects back from the same context object, so it passes only if members beyond the
 * base context can be reached through the ContextType option.
 */
using NUnit.Framework;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CybeLor.AppSuite.Scripting.Testing;

/// <summary>
/// Self-test that scripts call methods and set properties of a context of its own type, <see cref="ITestContext"/>.
/// </summary>
class ContextAccessingTest(IAppSuiteApplication app) : BaseScriptTest(app, "ContextAccessing")
{
	// Context with a test method and property.
	class TestContext(IApplication app) : MockUserInteractiveContext(app), ITestContext
	{
		/// <summary>
		/// Wraps the argument in brackets, so the scripts' call with "test" gives "[test]", the
		/// value checked after the run.
		/// </summary>
		public string TestMethod(string arg) => $"[{arg}]";
		public string TestProperty { get; set; } = "";
	}

	// Create script.
	protected override IScript OnCreateScript(ScriptLanguage language) =>
		ScriptManager.Default.CreateScript(language, language switch
		{
			ScriptLanguage.CSharp => "Context.TestProperty = Context.TestMethod(\"test\");\nContext.ShowMessageDialog(Context.TestProperty);",
			ScriptLanguage.Python => "Context.TestProperty = Context.TestMethod(\"test\")\nContext.ShowMessageDialog(Context.TestProperty)",
			ScriptLanguage.JavaScript => "Context.testProperty = Context.testMethod(\"test\");\nContext.showMessageDialog(Context.testProperty);",
			_ => throw new NotImplementedException($"Unsupported language: {language}.")
		}, new ScriptOptions { ContextType = typeof(ITestContext) });

	// Run script.
	protected override async Task OnRunScriptAsync(IScript script, CancellationToken cancellationToken)
	{
		var context = new TestContext(this.Application);
		await script.RunAsync(context, cancellationToken);
		Assert.That(context.TestProperty, Is.EqualTo("[test]"));
		// This flag comes from the base mock and shows that the script could still reach inherited
		// members, not just those added by ITestContext.
		Assert.That(context.IsShowMessageDialogCalled, "Message dialog not shown.");
	}
}

/*
 * Checks that a script can create MockClrType by its simple name once ScriptOptions imports its
 * namespace and references its assembly, then call TestMethod and store the result in the context
 * data.
 */
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CybeLor.AppSuite.Scripting.Testing;

/// <summary>
/// Self-test that scripts use types of the namespaces in <see cref="ScriptOptions.ImportedNamespaces"/> by simple name.
/// </summary>
class ImportNamespacesTest(IAppSuiteApplication app) : BaseScriptTest(app, "ImportNamespaces")
{
	// Create script.
	protected override IScript OnCreateScript(ScriptLanguage language) =>
		ScriptManager.Default.CreateScript(language, language switch
		{
			ScriptLanguage.CSharp => "var instance = new MockClrType();\nContext.Data[\"Result\"] = instance.TestMethod();",
			ScriptLanguage.Python => "instance = MockClrType()\nContext.Data[\"Result\"] = instance.TestMethod()",
			ScriptLanguage.JavaScript => "const instance = new MockClrType();\nContext.data[\"Result\"] = instance.testMethod();",
			_ => throw new NotImplementedException($"Unsupported language: {language}.")
		}, new ScriptOptions
		{
			ImportedNamespaces = new HashSet<string> { typeof(MockClrType).Namespace! },
			ReferencedAssemblies = new HashSet<System.Reflection.Assembly> { typeof(MockClrType).Assembly },
		});

	// Run script.
	protected override async Task OnRunScriptAsync(IScript script, CancellationToken cancellationToken)
	{
		var context = new MockContext(this.Application);
		// Both options set in OnCreateScript are needed here: without the assembly reference the
		// type cannot be found, and without the namespace import its simple name cannot be
		// resolved.
		await script.RunAsync(context, cancellationToken);
		// The check expects the boolean true as stored, so a string such as "True" in the data
		// would not count as equal.
		Assert.That(context.Data["Result"], Is.EqualTo(true));
	}
}

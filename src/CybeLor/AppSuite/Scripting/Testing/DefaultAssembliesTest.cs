/*
 * Runs a script that sorts a list and tests a regular expression using only default types, with no
 * ScriptOptions given, and checks the text it writes to the context data.
 */
using NUnit.Framework;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CybeLor.AppSuite.Scripting.Testing;

/// <summary>
/// Self-test that scripts use types of the default assemblies without any option.
/// </summary>
class DefaultAssembliesTest(IAppSuiteApplication app) : BaseScriptTest(app, "DefaultAssemblies")
{
	// Create script.
	protected override IScript OnCreateScript(ScriptLanguage language) =>
		ScriptManager.Default.CreateScript(language, language switch
		{
			ScriptLanguage.CSharp => "var list = new List<int> { 3, 1, 2 };\nlist.Sort();\nContext.Data[\"Result\"] = string.Join(\",\", list) + \":\" + System.Text.RegularExpressions.Regex.IsMatch(\"abc\", \"^a\");",
			ScriptLanguage.Python => "import System\nfrom System.Collections.Generic import List\nlist = List[int]([3, 1, 2])\nlist.Sort()\nContext.Data[\"Result\"] = System.String.Join(\",\", list) + \":\" + str(System.Text.RegularExpressions.Regex.IsMatch(\"abc\", \"^a\"))",
			ScriptLanguage.JavaScript => "const list = [3, 1, 2];\nlist.sort();\nContext.data[\"Result\"] = list.join(\",\") + \":\" + (/^a/.test(\"abc\") ? \"True\" : \"False\");",
			_ => throw new NotImplementedException($"Unsupported language: {language}.")
		}, default);

	// Run script.
	protected override async Task OnRunScriptAsync(IScript script, CancellationToken cancellationToken)
	{
		var context = new MockContext(this.Application);
		await script.RunAsync(context, cancellationToken);
		// Sorting 3, 1, 2 gives "1,2,3", and "abc" matches "^a". C# and Python turn that boolean
		// into "True" when converting it to a string, while the JavaScript script spells "True"
		// out itself, so each language must produce "1,2,3:True".
		Assert.That(context.Data["Result"], Is.EqualTo("1,2,3:True"));
	}
}

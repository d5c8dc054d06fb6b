/*
 * Runs a script in C#, Python, JavaScript or TypeScript that constructs MockClrType, calls its
 * test method, and writes the return value and the instance's called flag into the context's Data
 * dictionary. The test then asserts that both values are present and true. OnCreateScript passes
 * this.options, which stays null until OnSetupAsync assigns it, so setup has to come before script
 * creation.
 */
using CybeLor.AppSuite;
using CybeLor.Collections;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CybeLor.AppSuite.Scripting.Testing;

/// <summary>
/// One test body covers every language OnCreateScript handles. Any other language throws
/// NotImplementedException while the script is being built.
/// </summary>
class ImportTypesTest
    : BaseScriptTest
{
    // Fields.
    ScriptOptions options;
    
    // Constructor.
    public ImportTypesTest(IAppSuiteApplication app) : base(app, "Import CLR types")
    { }
    
    // Create script.
    protected override IScript OnCreateScript(ScriptLanguage language) =>
        ScriptManager.Default.CreateScript(language, language switch
        {
            // CSharp
            ScriptLanguage.CSharp => """
                var instance = new CybeLor.AppSuite.Scripting.Testing.MockClrType();
                Context.Data["TestMethodResult"] = instance.TestMethod();
                Context.Data["IsTestMethodCalled"] = instance.IsTestMethodCalled;
                """,
            // Python
            ScriptLanguage.Python => """
                instance = CybeLor.AppSuite.Scripting.Testing.MockClrType.__new__(CybeLor.AppSuite.Scripting.Testing.MockClrType)
                Context.Data["TestMethodResult"] = instance.TestMethod()
                Context.Data["IsTestMethodCalled"] = instance.IsTestMethodCalled
                """.TrimIndents(),
            // JavaScript
            ScriptLanguage.Javascript or 
            // TypeScript
            ScriptLanguage.Typescript => """
                const instance = new CybeLor.AppSuite.Scripting.Testing.MockClrType();
                Context.data["TestMethodResult"] = instance.testMethod();
                Context.data["IsTestMethodCalled"] = instance.isTestMethodCalled;
                """.TrimIndents(),
            _ => throw new NotImplementedException($"Unsupported language: {language}.")
        }
        ,
        this.options);
    
    // Run script.
    protected override async Task OnRunScriptAsync(IScript script, CancellationToken cancellationToken)
    {
        // A new context for each run starts with an empty Data dictionary, so keys left over from
        // an earlier run cannot satisfy the assertions.
        var context = new MockContext(this.Application);
        await script.RunAsync(context, cancellationToken);
        // Presence is checked before value, so a missing key fails with a different message than a
        // wrong result.
        Assert.That(context.Data.TryGetValue("TestMethodResult", out bool testMethodResult), $"'TestMethod' result missed.");
        Assert.That(testMethodResult, $"Unexpected 'TestMethod' result.");
        // TestMethod is the only place that sets this flag, so a true value shows that the call
        // reached the imported CLR instance.
        Assert.That(context.Data.TryGetValue("IsTestMethodCalled", out bool isTestMethodCalled), $"'IsTestMethodCalled' result missed.");
        Assert.That(isTestMethodCalled, $"Unexpected 'IsTestMethodCalled' result.");
    }

    // Setup.
    protected override async Task OnSetupAsync()
    {
        // The base setup runs first. Only after it do the options import MockClrType and declare
        // IContext as the context type.
        await base.OnSetupAsync();

        // initialize options
        this.options = new ScriptOptions() {
            ContextType = typeof(IContext),
            ImportedTypes = new HashSet<Type> { typeof(MockClrType) },
        };
    }
}

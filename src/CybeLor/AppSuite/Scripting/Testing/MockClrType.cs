#pragma warning disable CS1591
using CybeLor.AppSuite;
using System;
using System.ComponentModel;

namespace CybeLor.AppSuite.Scripting.Testing;

/// <summary>
/// Mock CLR type for import test.
/// </summary>
[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Never)]
public class MockClrType
{
    // Constants.
    public const bool TestMethodResult = true;
    
    // Fields.
    public bool IsTestMethodCalled;


    /// <summary>
    /// Initialize new <see cref="MockClrType"/> instance.
    /// </summary>
    public MockClrType()
    {
        // Construction is refused outside testing mode, and also when no application exists, so
        // scripts cannot create this type in normal use.
        if (IAppSuiteApplication.CurrentOrNull?.IsTestingMode != true)
            throw new InvalidOperationException();
    }
    

    /// <summary>
    /// Test method.
    /// </summary>
    /// <returns><see cref="TestMethodResult"/>.</returns>
    public bool TestMethod()
    {
        // The flag is set before returning so a script reading IsTestMethodCalled after the call
        // sees true.
        this.IsTestMethodCalled = true;
        return TestMethodResult;
    }
}

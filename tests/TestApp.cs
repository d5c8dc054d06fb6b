/*
 * Sets up the headless Avalonia application in debug and testing mode and shares one lazily
 * created script manager across all tests. Tests run one at a time with one application per
 * assembly. So the static manager, and the app's culture and theme, carry over from test to test.
 */
using Avalonia;
using Xunit;
using Avalonia.Headless;
using CybeLor.AppSuite;
using CybeLor.AppSuite.Scripting;

[assembly: AvaloniaTestApplication(typeof(CybeLor.AppSuite.Scripting.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace CybeLor.AppSuite.Scripting.Tests;

// Host stand-in and script manager shared by the tests.
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure(() => new AppSuiteApplication { IsDebugMode = true, IsTestingMode = true }).UseHeadless(new AvaloniaHeadlessPlatformOptions());

    static ScriptManagerImpl? manager;

    // Create and initialize the manager once, on the UI thread.
    public static ScriptManagerImpl Manager
    {
        get
        {
            if (manager is null)
            {
                // InitializeAsync is waited on synchronously, so the first use blocks until the
                // manager is ready.
                manager = new ScriptManagerImpl((IAppSuiteApplication)Avalonia.Application.Current!);
                manager.InitializeAsync().Wait();
            }
            return manager;
        }
    }

    public static AppSuiteApplication App => (AppSuiteApplication)Avalonia.Application.Current!;
}

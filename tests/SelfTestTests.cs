/*
 * Touching the shared manager in testing mode should register its test cases. Running them all
 * must give 9 cases, each with one result per language in the order Python3, JavaScript, CSharp,
 * and every CSharp result must pass.
 */
using Avalonia.Headless.XUnit;
using CybeLor.AppSuite.Testing;
using Xunit;

namespace CybeLor.AppSuite.Scripting.Tests;

public class SelfTestTests
{
    [AvaloniaFact]
    public async Task TestingMode_RegistersCases_WhichRunPerLanguage_AndPassForCSharp()
    {
        _ = TestApp.Manager;
        var results = await TestManager.Default.RunTestsAsync(TestApp.App, null, CancellationToken.None);
        Assert.Equal(9, results.Select(it => it.TestName).Distinct().Count());
        Assert.All(results.GroupBy(it => it.TestName), group => Assert.Equal(new[] { "Python3", "JavaScript", "CSharp" }, group.Select(it => it.Subject)));
        Assert.All(results.Where(it => it.Subject == "CSharp"), it => Assert.True(it.Passed, $"{it.TestName}: {it.Error}"));
    }
}

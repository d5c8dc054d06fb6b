// Stands in for the app framework: the in-app test manager and the base of its test cases.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CybeLor.AppSuite.Testing
{
    /// <summary>
    /// Outcome of one test case, or of one subject of it.
    /// </summary>
    /// <param name="TestName">Name of test case.</param>
    /// <param name="Subject">Subject inside the test case, or null.</param>
    /// <param name="Error">Error, or null when passed.</param>
    public record TestResult(string TestName, string? Subject, Exception? Error)
    {
        /// <summary>Whether the test passed.</summary>
        public bool Passed => this.Error is null;
    }

    /// <summary>
    /// Base of test cases run by <see cref="TestManager"/>.
    /// </summary>
    public abstract class TestCase(IAppSuiteApplication app, string name)
    {
        readonly List<TestResult> results = new();

        /// <summary>Application.</summary>
        public IAppSuiteApplication Application { get; } = app;

        /// <summary>Name of test case.</summary>
        public string Name { get; } = name;

        /// <summary>Run the test.</summary>
        protected abstract Task OnRunAsync(CancellationToken cancellationToken);

        /// <summary>Prepare running the test.</summary>
        protected virtual Task OnSetupAsync() => Task.CompletedTask;

        /// <summary>Clean up after running the test.</summary>
        protected virtual Task OnTearDownAsync() => Task.CompletedTask;

        /// <summary>Report outcome of one subject of the test.</summary>
        protected void ReportResult(string subject, Exception? error)
        {
            lock (this.results)
                this.results.Add(new(this.Name, subject, error));
        }

        /// <summary>
        /// Set up, run and tear down the test.
        /// </summary>
        /// <returns>Outcomes of the subjects, or of the whole test when it reported none.</returns>
        public async Task<IList<TestResult>> RunAsync(CancellationToken cancellationToken)
        {
            lock (this.results)
                this.results.Clear();
            Exception? error = null;
            try
            {
                await this.OnSetupAsync();
                try
                {
                    await this.OnRunAsync(cancellationToken);
                }
                finally
                {
                    await this.OnTearDownAsync();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            lock (this.results)
            {
                if (error is not null || this.results.Count == 0)
                    this.results.Add(new(this.Name, null, error));
                return this.results.ToArray();
            }
        }
    }

    /// <summary>
    /// Manager of in-app test cases.
    /// </summary>
    public class TestManager
    {
        readonly List<Type> testCaseTypes = new();

        /// <summary>Default instance.</summary>
        public static TestManager Default { get; } = new();

        /// <summary>
        /// Add a type of test case; it is created with the application when tests run.
        /// </summary>
        public void AddTestCase(Type type)
        {
            if (!typeof(TestCase).IsAssignableFrom(type))
                throw new ArgumentException($"{type} is not a test case.");
            lock (this.testCaseTypes)
            {
                if (!this.testCaseTypes.Contains(type))
                    this.testCaseTypes.Add(type);
            }
        }

        /// <summary>
        /// Run every added test case in turn.
        /// </summary>
        /// <param name="app">Application.</param>
        /// <param name="onResult">Called with each outcome.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>All outcomes.</returns>
        public async Task<IList<TestResult>> RunTestsAsync(IAppSuiteApplication app, Action<TestResult>? onResult, CancellationToken cancellationToken)
        {
            Type[] types;
            lock (this.testCaseTypes)
                types = this.testCaseTypes.ToArray();
            var results = new List<TestResult>();
            foreach (var type in types)
            {
                var testCase = (TestCase)Activator.CreateInstance(type, app)!;
                foreach (var result in await testCase.RunAsync(cancellationToken))
                {
                    results.Add(result);
                    onResult?.Invoke(result);
                }
            }
            return results;
        }
    }
}

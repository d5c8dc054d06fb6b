using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CybeLor.AppSuite.Scripting;

/// <summary>
/// Script without source: it has no compilation results, compiles as success and runs to no value.
/// </summary>
class EmptyScript(IAppSuiteApplication app, ScriptLanguage language) : IScript
{
	/// <inheritdoc/>
	public IAppSuiteApplication Application => app;

	/// <inheritdoc/>
	public Task<bool> CompileAsync(CancellationToken cancellationToken) => Task.FromResult(true);

	/// <inheritdoc/>
	public IList<ICompilationResult> CompilationResults => Array.Empty<ICompilationResult>();

	/// <inheritdoc/>
	public void Dispose()
	{ }

	/// <inheritdoc/>
	public bool Equals(IScript? script) => script is not null && script.IsEmpty && script.Language == language;

	/// <inheritdoc/>
	public override bool Equals(object? obj) => obj is IScript script && this.Equals(script);

	/// <inheritdoc/>
	public override int GetHashCode() => (int)language;

	/// <inheritdoc/>
	public bool HasCompilationError => false;

	/// <inheritdoc/>
	public bool HasRuntimeError => false;

	/// <inheritdoc/>
	public bool IsEmpty => true;

	/// <inheritdoc/>
	public bool IsTemplate => false;

	/// <inheritdoc/>
	public ScriptLanguage Language => language;

	/// <inheritdoc/>
	public ScriptOptions Options => default;

	/// <inheritdoc/>
	public Task<object?> RunAsync(IContext context, CancellationToken cancellationToken) => Task.FromResult<object?>(null);

	/// <inheritdoc/>
	public Task<TResult?> RunAsync<TResult>(IContext context, CancellationToken cancellationToken) => Task.FromResult<TResult?>(default);

	/// <inheritdoc/>
	public IScript Share() => new EmptyScript(app, language);

	/// <inheritdoc/>
	public string? Source => "";
}

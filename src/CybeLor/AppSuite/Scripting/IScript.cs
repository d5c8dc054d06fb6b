using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CybeLor.AppSuite.Scripting;

/// <summary>
/// Script which can be compiled and run against a context.
/// </summary>
public interface IScript : IShareableDisposable<IScript>, IEquatable<IScript>
{
	/// <summary>
	/// Get application.
	/// </summary>
	IAppSuiteApplication Application { get; }

	/// <summary>
	/// Compile script asynchronously.
	/// </summary>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>True if compilation succeeded.</returns>
	Task<bool> CompileAsync(CancellationToken cancellationToken);

	/// <summary>
	/// Get results of latest compilation.
	/// </summary>
	IList<ICompilationResult> CompilationResults { get; }

	/// <summary>
	/// Check whether error occurred in latest compilation or not.
	/// </summary>
	bool HasCompilationError { get; }

	/// <summary>
	/// Check whether error occurred while running or not.
	/// </summary>
	bool HasRuntimeError { get; }

	/// <summary>
	/// Check whether script is empty or not.
	/// </summary>
	bool IsEmpty { get; }

	/// <summary>
	/// Check whether script is template or not.
	/// </summary>
	bool IsTemplate { get; }

	/// <summary>
	/// Get language.
	/// </summary>
	ScriptLanguage Language { get; }

	/// <summary>
	/// Get options for script running.
	/// </summary>
	ScriptOptions Options { get; }

	/// <summary>
	/// Run script, compiling it first when needed.
	/// </summary>
	/// <param name="context">Context of running.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Result of script.</returns>
	Task<object?> RunAsync(IContext context, CancellationToken cancellationToken);

	/// <summary>
	/// Run script and get its result as given type; results are converted to number types when needed.
	/// </summary>
	/// <param name="context">Context of running.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Result of script.</returns>
	Task<TResult?> RunAsync<TResult>(IContext context, CancellationToken cancellationToken);

	/// <summary>
	/// Get source.
	/// </summary>
	string? Source { get; }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CybeLor;
using CybeLor.AppSuite;
using CybeLor.AppSuite.Scripting;
using CybeLor.Collections;
using CybeLor.Logging;
using CybeLor.Threading;
using CybeLor.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace App.Scripting
{
	/// <summary>
	/// Script.
	/// </summary>
	abstract class ScriptBase : BaseDisposable, IScript
	{
		/// <summary>
		/// <see cref="FixedThreadsTaskFactory"/> used to compile scripts.
		/// </summary>
		internal static readonly FixedThreadsTaskFactory compilationTaskFactory = new("ScriptCompilation", 4, true);

		/// <summary>
		/// <see cref="FixedThreadsTaskFactory"/> used to run scripts.
		/// </summary>
		internal static readonly FixedThreadsTaskFactory executionTaskFactory = new("ScriptExecution", 16, true);
		
		/// <summary>
		/// <see cref="FixedThreadsTaskFactory"/> used for logging of scripts.
		/// </summary>
		internal static readonly FixedThreadsTaskFactory loggingTaskFactory = new("ScriptLogging", 16, true);


		// Static fields.
		static long NextId;
		static readonly Stopwatch Stopwatch = new();


		// Fields.
		volatile bool isCompiled;
		volatile bool isCompilationSucceeded;
		volatile ILogger? logger;
		readonly IAppSuiteApplication app;
		readonly object compilationLock = new();
		IList<ICompilationResult> compilationResults;
		bool hasCompilationError;
		bool hasRuntimeError;
		readonly long id;
		readonly bool isTemplate;
		readonly ScriptLanguage language;
		readonly ScriptManagerImpl manager;
		readonly ScriptOptions options;
		readonly string? source;


		/// <summary>
		/// Initialize new <see cref="ScriptBase"/> instance.
		/// </summary>
		/// <param name="manager">Script manager.</param>
		/// <param name="language">Language.</param>
		/// <param name="source">Source.</param>
		/// <param name="isTemplate">True if script is a template.</param>
		/// <param name="options">Options for script running.</param>
		protected ScriptBase(ScriptManagerImpl manager, ScriptLanguage language, string? source, bool isTemplate, ScriptOptions options)
		{
			this.app = manager.Application;
			// Starts as an empty list so results are never null before the first compilation.
			this.CompilationResults = Array.Empty<ICompilationResult>();
			// Interlocked keeps IDs unique when scripts are created on several threads at once.
			this.id = Interlocked.Increment(ref NextId);
			this.isTemplate = isTemplate;
			this.language = language;
			this.options = options;
			this.manager = manager;
			this.source = source;
		}


		/// <summary>
		/// Initialize new <see cref="ScriptBase"/> instance by copying from another script.
		/// </summary>
		/// <param name="script">Script to clone from.</param>
		protected ScriptBase(ScriptBase script)
		{
			this.app = script.Application;
			this.CompilationResults = script.CompilationResults;
			this.hasCompilationError = script.hasCompilationError;
			this.hasRuntimeError = script.hasRuntimeError;
			// A clone gets its own ID, so its logger category differs from the source's.
			this.id = Interlocked.Increment(ref NextId);
			this.isTemplate = script.isTemplate;
			this.language = script.language;
			this.options = script.options;
			this.manager = script.manager;
			this.source = script.source;
			// Compiled state is copied only when the source finished compiling, and the success
			// flag moves together with isCompiled.
			if (script.isCompiled)
			{
				this.isCompiled = true;
				this.isCompilationSucceeded = script.isCompilationSucceeded;
			}
		}


		/// <summary>
		/// Get <see cref="IAppSuiteApplication"/>.
		/// </summary>
		public IAppSuiteApplication Application { get => this.app; }


		/// <summary>
		/// Compile script.
		/// </summary>
		/// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
		/// <returns>Results of compilation.</returns>
		protected abstract IList<ICompilationResult> CompileCore(CancellationToken cancellationToken);


		/// <summary>
		/// Compile script asynchronously.
		/// </summary>
		/// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
		/// <returns>Task of compiling script.</returns>
		public Task<bool> CompileAsync(CancellationToken cancellationToken)
		{
			// check state
			this.VerifyDisposed();
			if (cancellationToken.IsCancellationRequested)
				throw new TaskCanceledException();
			// Fast path: a finished compilation returns its remembered outcome without scheduling
			// a task.
			if (this.isCompiled)
				return Task.FromResult(this.isCompilationSucceeded);

			// start task
			return new Task<bool>(() => this.Compile(cancellationToken)).Also(it => it.Start(compilationTaskFactory.Scheduler));
		}


		/// <summary>
		/// Get results of latest compilation.
		/// </summary>
		public IList<ICompilationResult> CompilationResults
		{
			get => this.compilationResults;
			private set => this.compilationResults = value;
		}


		// Compile script.
		bool Compile(CancellationToken cancellationToken)
		{
			// check state
			if (this.isCompiled)
				return this.isCompilationSucceeded;
			// A quick try first, so the uncontended case neither waits nor logs.
			if (!Monitor.TryEnter(this.compilationLock))
			{
				if (this.Application.IsDebugMode)
					this.Logger.LogTrace("Waiting for compilation completed in another thread");
				while (true)
				{
					// Waits in 500 ms slices so cancellation is noticed while another thread
					// compiles.
					if (Monitor.TryEnter(this.compilationLock, 500))
						break;
					if (cancellationToken.IsCancellationRequested)
					{
						this.Logger.LogWarning("Task canceled while waiting for compilation completed in another thread");
						throw new TaskCanceledException();
					}
				}
			}
			try
			{
				// check state again
				if (this.Application.IsDebugMode)
					this.Logger.LogTrace("Compilation lock entered");
				// Another thread may have finished while this one waited, so the check is repeated
				// under the lock.
				if (this.isCompiled)
				{
					if (this.Application.IsDebugMode)
						this.Logger.LogTrace("Compilation completed in another thread");
					return this.isCompilationSucceeded;
				}

				// compile
				if (this.Application.IsDebugMode)
					this.Logger.LogTrace("Start compiling script");
				try
				{
					this.CompilationResults = this.CompileCore(cancellationToken);
					// Success only when no result is an Error. An empty list counts as success.
					this.isCompilationSucceeded = this.CompilationResults.Let(it =>
					{
						for (var i = it.Count - 1; i >= 0; --i)
						{
							if (it[i].Type == CompilationResultType.Error)
								return false;
						}
						return true;
					});
					this.hasCompilationError = !this.isCompilationSucceeded;
					if (this.hasCompilationError)
						this.Logger.LogError("Compilation error occurred");
					else if (this.Application.IsDebugMode)
						this.Logger.LogTrace("Compilation completed");
				}
				catch (Exception ex)
				{
					if (ex is TaskCanceledException)
					{
						this.Logger.LogWarning("Compilation was cancelled");
						throw;
					}
					// An exception after cancellation is reported as cancellation, and no error
					// result is recorded.
					if (cancellationToken.IsCancellationRequested)
					{
						this.Logger.LogWarning("Compilation was cancelled");
						throw new TaskCanceledException();
					}
					// Any other exception becomes a single Error result with line and column -1,
					// which later selects the message format without position.
					this.CompilationResults = new ICompilationResult[]
					{
						new CompilationResult(CompilationResultType.Error, $"{ex.GetType().Name}: {ex.Message}", -1, -1)
					}.AsReadOnly();
					this.hasCompilationError = true;
				}
				finally
				{
					// Set even when CompileCore throws or is cancelled. Later calls then never
					// compile again and return isCompilationSucceeded.
					this.isCompiled = true;
				}

				// check cancellation
				if (cancellationToken.IsCancellationRequested)
				{
					this.Logger.LogWarning("Compilation was cancelled");
					throw new TaskCanceledException();
				}
			}
			finally
			{
				Monitor.Exit(this.compilationLock);
			}
			return this.isCompilationSucceeded;
		}


		// Convert object to builtin number type.
		static object? ConvertToScriptNumbers(object o, Type targetType)
		{
			// try underlying number
			if (o is string s)
			{
				// String input is parsed with the current culture. Bad text throws FormatException
				// and out-of-range text throws OverflowException.
				if (targetType == typeof(int))
					return int.Parse(s);
				if (targetType == typeof(double))
					return double.Parse(s);
				if (targetType == typeof(float))
					return float.Parse(s);
				if (targetType == typeof(long))
					return long.Parse(s);
				if (targetType == typeof(uint))
					return uint.Parse(s);
				if (targetType == typeof(byte))
					return byte.Parse(s);
				if (targetType == typeof(short))
					return short.Parse(s);
				if (targetType == typeof(ushort))
					return ushort.Parse(s);
				if (targetType == typeof(sbyte))
					return sbyte.Parse(s);
				if (targetType == typeof(ulong))
					return ulong.Parse(s);
			}
			else if (o is IConvertible c)
			{
				// A null provider means the current culture. Values outside the target range throw
				// OverflowException.
				if (targetType == typeof(int))
					return c.ToInt32(null);
				if (targetType == typeof(double))
					return c.ToDouble(null);
				if (targetType == typeof(float))
					return c.ToSingle(null);
				if (targetType == typeof(long))
					return c.ToInt64(null);
				if (targetType == typeof(uint))
					return c.ToUInt32(null);
				if (targetType == typeof(byte))
					return c.ToByte(null);
				if (targetType == typeof(short))
					return c.ToInt16(null);
				if (targetType == typeof(ushort))
					return c.ToUInt16(null);
				if (targetType == typeof(sbyte))
					return c.ToSByte(null);
				if (targetType == typeof(ulong))
					return c.ToUInt64(null);
			}
			// Reached for targets outside the ten supported types, and for input that is neither a
			// string nor IConvertible.
			throw new InvalidCastException();
		}


		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{ }


		/// <inheritdoc/>
		public virtual bool Equals(IScript? script)
		{
			// A disposed script never equals anything, not even itself.
			if (script != null && !this.IsDisposed)
			{
				// Only a ScriptBase can be seen as disposed; other IScript implementations are
				// compared by language and source alone.
				if ((script as ScriptBase)?.IsDisposed != true && script.Language == this.Language)
					return script.Source == this.Source;
			}
			return false;
		}


		/// <inheritdoc/>
		public override bool Equals(object? obj) =>
			obj is IScript script && this.Equals(script);


		/// <summary>
		/// Run script.
		/// </summary>
		/// <param name="context">Context of running.</param>
		/// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
		/// <returns>Result of script.</returns>
		protected abstract object? ExecuteCore(IContext context, CancellationToken cancellationToken);


		/// <summary>
		/// Get name to be shown for the script.
		/// </summary>
		/// <returns>Name.</returns>
		protected abstract string GetDisplayName();


		/// <inheritdoc/>
		public override int GetHashCode() =>
			this.Source?.GetHashCode() ?? 0;


		/// <summary>
		/// Get unique ID of this instance.
		/// </summary>
		/// <returns>ID.</returns>
		protected long GetInstanceId() => this.id;


		/// <summary>
		/// Get <see cref="ScriptManagerImpl"/>.
		/// </summary>
		/// <returns><see cref="ScriptManagerImpl"/>.</returns>
		protected ScriptManagerImpl GetScriptManager() => this.manager;
		/// <summary>
		/// <see cref="ScriptManagerImpl"/> which created the script.
		/// </summary>
		protected ScriptManagerImpl ScriptManager => this.GetScriptManager();


		/// <summary>
		/// Check whether error occurred in latest compilation or not.
		/// </summary>
		public bool HasCompilationError { get => this.hasCompilationError; }


		/// <summary>
		/// Check whether error occurred while running or not.
		/// </summary>
		public bool HasRuntimeError { get => this.hasRuntimeError; }


		/// <summary>
		/// Check whether script is empty or not.
		/// </summary>
		public bool IsEmpty { get => false; }


		// Determine whether the type is a builtin number type or not.
		static bool IsScriptNumberType(Type type) => type.IsValueType 
			&& !type.IsEnum 
			&& (type == typeof(int) 
				|| type == typeof(double)
				|| type == typeof(float)
				|| type == typeof(long)
				|| type == typeof(uint)
				|| type == typeof(byte)
				|| type == typeof(short)
				|| type == typeof(ushort)
				|| type == typeof(sbyte)
				|| type == typeof(ulong)
			);


		/// <summary>
		/// Check whether script is template or not.
		/// </summary>
		public bool IsTemplate { get => this.isTemplate; }


		/// <summary>
		/// Get <see cref="ScriptLanguage"/>.
		/// </summary>
		public ScriptLanguage Language { get => this.language; }


		/// <summary>
		/// Get <see cref="ILogger"/> for this script.
		/// </summary>
		[ThreadSafe]
		protected ILogger Logger => this.logger ?? this.Lock(() => this.logger ?? this.Let(_ =>
		{
			return this.Application.LoggerFactory.CreateLogger($"{this.GetDisplayName()}[{this.GetInstanceId()}]").Also(it => this.logger = it);
		}));


		/// <summary>
		/// Get options for script running.
		/// </summary>
		public ScriptOptions Options { get =>  this.options; }


		/// <summary>
		/// Run script, compiling it first when needed.
		/// </summary>
		/// <param name="context">Context of running.</param>
		/// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
		/// <returns>Result of script.</returns>
		public Task<object?> RunAsync(IContext context, CancellationToken cancellationToken) =>
			this.RunAsync<object?>(context, cancellationToken);


		/// <summary>
		/// Run script, compiling it first when needed, and get its result as given type.
		/// </summary>
		/// <param name="context">Context of running.</param>
		/// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
		/// <returns>Result of script, converted when a number type is asked.</returns>
		public async Task<TResult?> RunAsync<TResult>(IContext context, CancellationToken cancellationToken)
		{
			// compile
			this.VerifyDisposed();
			if (!await this.CompileAsync(cancellationToken))
			{
				this.PrintLatestCompilationError(context);
				return default;
			}

			// run
			object? result;
			this.manager.OnScriptRunningStarted();
			try
			{
				result = await new Task<object?>(() => this.ExecuteCore(context, cancellationToken)).Also(it => it.Start(executionTaskFactory.Scheduler));
				this.hasRuntimeError = false;
			}
			catch (Exception ex) when (!(ex is OperationCanceledException && cancellationToken.IsCancellationRequested))
			{
				this.hasRuntimeError = true;
				this.PrintScriptError(context, ex);
				throw;
			}
			finally
			{
				this.manager.OnScriptRunningCompleted();
			}

			// convert result
			if (result is null)
				return default;
			if (result is TResult typedResult)
				return typedResult;
			if (IsScriptNumberType(typeof(TResult)))
				return (TResult?)ConvertToScriptNumbers(result, typeof(TResult));
			return (TResult)result;
		}


		/// <summary>
		/// Create a shared instance of the script.
		/// </summary>
		/// <returns>Shared instance.</returns>
		public abstract ScriptBase Share();


		// Explicit implementation.
		IScript IShareableDisposable<IScript>.Share() => this.Share();


		/// <summary>
		/// Get source.
		/// </summary>
		public string? Source { get => this.source; }


		// Print latest compilation error.
		void PrintLatestCompilationError(IContext context)
		{
			// find error
			var error = this.CompilationResults.FirstOrDefault(it => it.Type == CompilationResultType.Error);
			if (error != null)
			{
				var errorMessage = error.Message;
				string formattedErrorMessage;
				// A StartLine of zero or less means no position is known, so only the message is
				// shown.
				if (error.StartLine <= 0)
					formattedErrorMessage = this.Application.GetFormattedString("Script.CompilationError.Format1", errorMessage);
				else if (error.StartColumn < 0)
					formattedErrorMessage = this.Application.GetFormattedString("Script.CompilationError.Format2", errorMessage, error.StartLine);
				else
					formattedErrorMessage = this.Application.GetFormattedString("Script.CompilationError.Format3", errorMessage, error.StartLine, error.StartColumn);
				context.Logger.LogError("{formattedErrorMessage}", formattedErrorMessage);
			}
			else
				context.Logger.LogError("{formattedErrorMessage}", this.Application.GetString("Script.CompilationError.General"));
		}


		// Print exception message.
		void PrintScriptError(IContext context, Exception ex)
		{
			// find error message
			string formattedErrorMessage;
			var errorMessage = ex.Message;
			if (ex is ScriptException scriptException)
			{
				if (scriptException.Line <= 0)
					formattedErrorMessage = this.Application.GetFormattedString("Script.Error.Format1", errorMessage);
				else if (scriptException.Column < 0)
					formattedErrorMessage = this.Application.GetFormattedString("Script.Error.Format2", errorMessage, scriptException.Line);
				else
					formattedErrorMessage = this.Application.GetFormattedString("Script.Error.Format3", errorMessage, scriptException.Line, scriptException.Column);
			}
			else
				formattedErrorMessage = this.Application.GetFormattedString("Script.Error.Format1", errorMessage);
			// The exception is passed along so the log keeps its stack trace, not only the
			// formatted message.
			context.Logger.LogError(ex, "{formattedErrorMessage}", formattedErrorMessage);
		}
	}
}

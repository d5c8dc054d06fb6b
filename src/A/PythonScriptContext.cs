/*
 * Runs user Python source through IronPython: CompileCore wraps the source in a function once,
 * compiles it on a shared syntax engine and maps the reported warnings and errors back to the
 * user's own line numbers. If there are no errors, it also gathers the assembly names and types
 * the script should be able to import. ExecuteCore relies on that wrapped source and those
 * gathered names. On its first run it compiles again on a separate execution engine, writes the
 * imports into the compiled code's default scope and caches the result. Each run then copies that
 * scope into a fresh one, adds logging and cancellation helpers, executes it, and turns any Python
 * exception the script stored into a ScriptException.
 */
namespace A;

using App.Scripting;
using CybeLor;
using CybeLor.AppSuite.Controls;
using CybeLor.AppSuite.Scripting;
using CybeLor.Collections;
using CybeLor.IO;
using CybeLor.Logging;
using CybeLor.Threading;
using IronPython.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Context of scripting in Python language.
/// </summary>
internal class PythonScriptContext : ScriptBase
{
    // Listener for compilation errors.
    class ErrorListener(int sourceLineCount) : Microsoft.Scripting.Hosting.ErrorListener
    {
        // Source line count from user.
        readonly int sourceLineCount = sourceLineCount;


        // Temporary result data.
        string? message;
        /// <summary>
        /// Together with message, this holds the last report that passed the line check, so an
        /// identical report that follows right after is ignored.
        /// </summary>
        SourceSpan messageSpan;

        // Active results.
        public readonly List<ICompilationResult> Results = [];


        // Reported error.
        public override void ErrorReported(ScriptSource source, string message, SourceSpan span, int errorCode, Severity severity)
        {
            // check reported error
            if (message == this.message && span.Equals(this.messageSpan))
                return;

            // check line
            var startLine = span.Start.Line - 1;
            var endLine = span.End.Line - 1;
            if (startLine <= 0 || endLine > this.sourceLineCount)
                return;

            // check severity
            if (severity == Severity.Warning)
            {
                // Columns are shifted left by 5 and clamped at 0, so column 9 becomes 4 and column
                // 3 becomes 0.
                this.Results.Add(new CompilationResult(CompilationResultType.Warning, message, startLine, Math.Max(0, span.Start.Column - 5), endLine, Math.Max(0, span.End.Column - 5)));
            }
            else if (severity == Severity.Error || severity == Severity.FatalError)
            {
                // Other errors, and the missing-entry error when it spans several lines, are
                // always kept; the single-line missing-entry error goes through the column check
                // below.
                if (message != Strings.PythonScriptMissingExecutionEntry || startLine != endLine)
                    this.Results.Add(new CompilationResult(CompilationResultType.Error, message, startLine, Math.Max(0, span.Start.Column - 5), endLine, Math.Max(0, span.End.Column - 5)));
                else
                {
                    // GetCodeLine takes the 1-based wrapped line number, which is why
                    // span.Start.Line is used here rather than startLine.
                    var codeLine = source.GetCodeLine(span.Start.Line);
                    // The single-line missing-entry error is kept only if its start or end column
                    // falls within the length of that code line.
                    if (span.Start.Column <= codeLine.Length || span.End.Column <= codeLine.Length)
                        this.Results.Add(new CompilationResult(CompilationResultType.Error, message, startLine, Math.Max(0, span.Start.Column - 5), endLine, Math.Max(0, span.End.Column - 5)));
                }
            }
            else
                return;
            
            // update
            this.message = message;
            // Only warnings and errors get this far, including a missing-entry error that the
            // column check rejected.
            this.messageSpan = span;
        }
    }


    // Static fields.
    [ThreadStatic]
    static CybeLor.AppSuite.Scripting.Application? application;
    /// <summary>
    /// Filled once for all contexts, under its own lock, on the first compile without errors.
    /// Assemblies that fail to load are skipped, so the list can be shorter than builtInClassNames;
    /// if every load fails, it stays empty and the next compile tries again.
    /// </summary>
    static readonly List<Assembly> builtInClasses = [];
    static readonly ISet<string> builtInClassNames = new HashSet<string>()
    {
        Strings.PythonNameBuiltInClassApplication,
        Strings.PythonNameBuiltInClassMessageDialog,
        Strings.PythonNameBuiltInClassDebug,
        Strings.PythonNameBuiltInClassLoggerExtensions,
        Strings.PythonNameBuiltInClassLogger,
        Strings.PythonNameBuiltInClassMath,
    };
    /// <summary>
    /// The syntax engine is used only by CompileCore. Like scriptEngine below, it is created lazily
    /// with a double-checked lock on typeof(PythonScriptContext).
    /// </summary>
    static volatile ScriptEngine? syntaxScriptEngine;
    static volatile ScriptEngine? scriptEngine;


    // Fields.
    readonly HashSet<string> additionalVariableNames = [];
    /// <summary>
    /// Types imported by name, as namespace plus type, into the default scope on the first
    /// execution.
    /// </summary>
    readonly List<Type> builtInClassTypes = [];
    /// <summary>
    /// Null until the first execution compiles and prepares the default scope; later executions
    /// reuse it.
    /// </summary>
    volatile CompiledCode? compiledCode;
    volatile int sourceLineCount;
    /// <summary>
    /// Subtracted from traceback line numbers in ExecuteCore, the same way ErrorListener subtracts
    /// 1 from span lines.
    /// </summary>
    volatile int sourceStartLine;
    volatile string? sourceWithFunction;


    // Constructor.
    public PythonScriptContext(ScriptManagerImpl scriptManager, ScriptLanguage language, string source, bool isTemplate, ScriptOptions options) : base(scriptManager, language, source, isTemplate, options)
    { }


    // Copy constructor.
    PythonScriptContext(PythonScriptContext context) : base(context)
    {
        // Only the wrapped source and its line numbers are copied; the share compiles its own code
        // and gathers its own imports.
        this.sourceWithFunction = context.sourceWithFunction;
        this.sourceLineCount = context.sourceLineCount;
        this.sourceStartLine = context.sourceStartLine;
    }


    // Add imported types and names of their assemblies.
    void AddTypes(ISet<Type> types)
    {
        // The types are added as given. The HashSet removes duplicate assembly names, and
        // assemblies without a name are skipped.
        this.builtInClassTypes.AddAll(types);
        foreach (var type in types)
        {
            var name = type.Assembly.GetName().Name;
            if (name is not null)
                this.additionalVariableNames.Add(name);
        }
    }


    /// <inheritdoc/>
    protected override IList<ICompilationResult> CompileCore(CancellationToken cancellationToken)
    {
        // warp source in function
        var stringBuilder = new StringBuilder();
        // The wrapping runs only once; later compiles, and copies made by Share, reuse
        // sourceWithFunction. For "a=1\nb=2", the result is the begin line, two indented lines,
        // the end line and the invocation, with sourceLineCount 2.
        var sourceLineCount = 0;
        if (this.sourceWithFunction == null)
        {
            using var sourceReader = new StringReader(this.Source);
            var sourceLine = sourceReader.ReadLine();
            stringBuilder.AppendLine(Strings.PythonScriptFunctionBegin);
            while (sourceLine != null)
            {
                ++sourceLineCount;
                stringBuilder.Append(Strings.PythonScriptFunctionIndent);
                stringBuilder.AppendLine(sourceLine);
                sourceLine = sourceReader.ReadLine();
            }

            stringBuilder.AppendLine(Strings.PythonScriptFunctionEnd);
            stringBuilder.Append(Strings.PythonScriptFunctionInvocation);

            this.sourceStartLine = 1;
            this.sourceLineCount = sourceLineCount;
            this.sourceWithFunction = stringBuilder.ToString();
        }
        
        // compile
        try
        {
            // create engine
            var engine = syntaxScriptEngine;
            // Double-checked creation: a second lock holder finds the engine already set and does
            // not replace it.
            if (engine is null)
            {
                lock (typeof(PythonScriptContext))
                {
                    if (syntaxScriptEngine is null)
                        syntaxScriptEngine = Python.CreateEngine();
                }
                engine = syntaxScriptEngine;
            }

            // create source
            var scriptSource = engine.CreateScriptSourceFromString(this.sourceWithFunction);

            // compile
            var errorListener = new ErrorListener(this.sourceLineCount);
            // The listener receives every report during compilation; a null result is handled
            // below as a failed compile.
            var compiledCode = scriptSource.Compile(errorListener);

            // check cancellation
            if (cancellationToken.IsCancellationRequested)
                throw new TaskCanceledException();

            // check compiled code
            if (compiledCode is null)
            {
                // If the compile gave no code and no report passed the listener's filters, a
                // single generic error with line and column -1 is returned instead.
                return errorListener.Results.IsNotEmpty()
                    ? errorListener.Results
                    : [new CompilationResult(CompilationResultType.Error, this.Application.GetStringNonNull(Strings.ScriptCompilationFailedMessage, Strings.ScriptCompilationFailedDefaultMessage), -1, -1)];
            }
            else if (errorListener.Results.FirstOrDefault(it => it.Type == CompilationResultType.Error) is null)
            {
                // get cached assemblies in options
                this.Options.ReferencedAssemblies?.Let(it =>
                {
                    // Import names are gathered only when no result has Error type; a compile with
                    // only warnings still goes on to gather them.
                    foreach (var assembly in it)
                    {
                        var name = assembly.GetName().Name;
                        if (!string.IsNullOrEmpty(name))
                            this.additionalVariableNames.Add(name);
                    }
                });

                // load built-in classes
                var appDomain = AppDomain.CurrentDomain;
                // The lock lets only one thread fill the shared list; other threads wait and then
                // read the filled list.
                lock (builtInClasses)
                {
                    if (builtInClasses.IsEmpty())
                    {
                        foreach(var name in builtInClassNames)
                        {
                            try
                            {
                                builtInClasses.Add(appDomain.Load(name));
                                this.Logger.LogTrace(Strings.PythonLoaderLoadBuildInClassFinished, name);
                            }
                            catch (Exception ex)
                            {
                                this.Logger.LogError(ex, Strings.PythonLoaderLoadBuildInClassFailed, name);
                            }
                        }
                    }
                }
                // Every qualifying compile adds the names of all loaded built-in assemblies,
                // whether this call loaded them or an earlier one did.
                foreach (var assembly in builtInClasses)
                {
                    var name = assembly.GetName().Name;
                    if (!string.IsNullOrEmpty(name))
                        this.additionalVariableNames.Add(name);
                }

                // get cached classes in options
                this.Options.ImportedTypes?.Let(this.AddTypes);
                
                // get built-in classes related to interactive context
                if (typeof(IUserInteractiveContext).IsAssignableFrom(this.Options.ContextType) && this.additionalVariableNames.Contains(Strings.PythonNameBuiltInClassMessageDialog))
                {
                    // The dialog enum types are imported only for interactive context types, and
                    // only if the message dialog assembly loaded.
                    this.builtInClassTypes.Add(typeof(MessageDialogButtons));
                    this.builtInClassTypes.Add(typeof(MessageDialogIcon));
                    this.builtInClassTypes.Add(typeof(MessageDialogResult));
                }
                // The name check covers both a loaded built-in assembly and a referenced assembly
                // with that name.
                if (this.additionalVariableNames.Contains(Strings.PythonNameBuiltInClassLoggerExtensions))
                    this.builtInClassTypes.Add(typeof(Microsoft.Extensions.Logging.LoggerExtensions));
            }

            // complete
            return errorListener.Results;
        }
        catch (Exception ex)
        {
            // Cancellation is passed on to the caller; any other failure is logged and reported as
            // one generic error.
            if (ex is TaskCanceledException)
                throw;
            this.Logger.LogError(ex, Strings.PythonScriptCompilationFailedMessage);
            return [new CompilationResult(CompilationResultType.Error, this.Application.GetStringNonNull(Strings.ScriptCompilationFailedMessage, Strings.ScriptCompilationFailedDefaultMessage), -1, -1)];
        }
    }


    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        // call base
        base.Dispose(disposing);

        // release references
        this.compiledCode = null;
        // The cached code and wrapped source are dropped, so nothing from this context is kept for
        // a later run.
        this.sourceWithFunction = null;
    }


    /// <inheritdoc/>
    protected override string GetDisplayName() => Strings.PythonScriptContextLoggerName;


    /// <inheritdoc/>
    protected override object? ExecuteCore(IContext context, CancellationToken cancellationToken)
    {
        // common functions
        bool IsCanceled() => cancellationToken.IsCancellationRequested;
        // These local functions capture this run's context and token and are handed to the script
        // as delegates below.
        void LogError(object? message) => context.Logger.LogError(Strings.ScriptLogMessageFormat, message?.ToString());
        void LogDebug(object? message) => context.Logger.LogDebug(Strings.ScriptLogMessageFormat, message?.ToString());
        void LogInformation(object? message) => context.Logger.LogInformation(Strings.ScriptLogMessageFormat, message?.ToString());
        void LogTrace(object? message) => context.Logger.LogTrace(Strings.ScriptLogMessageFormat, message?.ToString());
        void LogWarning(object? message) => context.Logger.LogWarning(Strings.ScriptLogMessageFormat, message?.ToString());

        // run
        try
        {
            // create engine
            var engine = scriptEngine;
            // Execution uses its own engine, separate from the syntax engine in CompileCore.
            if (engine is null)
            {
                lock (typeof(PythonScriptContext))
                {
                    if (scriptEngine is null)
                        scriptEngine = Python.CreateEngine();
                }
                engine = scriptEngine;
            }

            // warm up
            var compiledCode = this.compiledCode;
            // Only the first execution compiles and sets up imports; the prepared code is stored
            // at the end of this block.
            if (compiledCode is null)
            {
                // create source
                var scriptSource = engine.CreateScriptSourceFromString(this.sourceWithFunction);

                // compile
                try
                {
                    compiledCode = scriptSource.Compile();
                }
                catch (Exception ex)
                {
                    this.Logger.LogError(ex, Strings.PythonScriptCompilationBeforeRunFailedMessage);
                    // The context runs only after CompileCore, so this compile is expected to
                    // succeed; a failure is logged and rethrown so the outer catch wraps it.
                    throw;
                }

                // make use of build-in type
                var scope = compiledCode.DefaultScope;
                // Imports are run in the compiled code's default scope, so they persist and are
                // copied into every later run scope.
                if (this.additionalVariableNames.IsNotEmpty())
                {
                    // load built-in classes
                    engine.Execute(Strings.PythonImportBuiltInClassesStatement, scope);

                    // import cached assemblies in options
                    foreach (var name in this.additionalVariableNames)
                        engine.Execute(Strings.PythonImportNameStatementPrefix + name + Strings.PythonImportNameStatementPostfix, scope);
                }
                if (this.builtInClassTypes.IsNotEmpty())
                {
                    foreach (var type in this.builtInClassTypes)
                    {
                        // A type with a namespace is imported through both the namespace and the
                        // type name; a type without one uses the single-name form.
                        var nameSpace = type.Namespace;
                        if (!string.IsNullOrEmpty(nameSpace))
                            engine.Execute(Strings.PythonImportStatement2Prefix + nameSpace + Strings.PythonImportStatement2Postfix + type.Name, scope);
                        else
                            engine.Execute(Strings.PythonImportStatement3Prefix + type.Name, scope);
                    }
                }

                // prepare application
                if (application is null)
                    application = new CybeLor.AppSuite.Scripting.Application(this.Application);
                // The wrapper is per thread and created once per thread, around the Application of
                // the first context that runs on it; later contexts on that thread reuse it.
                scope.SetVariable(Strings.PythonVariableNameApplication, application);

                // update compiled code
                this.compiledCode = compiledCode;
            }

            // create scope
            var runScope = engine.CreateScope().Also(it =>
            {
                // share variables of default scope
                var defaultScope = compiledCode.DefaultScope;
                // Each run gets a fresh scope with the default-scope variables copied in, so the
                // per-run variables set below never reach the shared default scope.
                foreach (var kvPair in defaultScope.GetItems())
                    it.SetVariable(kvPair.Key, kvPair.Value);
            });

            // set build-in functions
            runScope.SetVariable(Strings.PythonVariableNameIsCanceled, (Func<bool>)IsCanceled);
            runScope.SetVariable(Strings.PythonVariableNameLogError, (Action<object?>)LogError);
            runScope.SetVariable(Strings.PythonVariableNameLogDebug, (Action<object?>)LogDebug);
            runScope.SetVariable(Strings.PythonVariableNameLogInfo, (Action<object?>)LogInformation);
            runScope.SetVariable(Strings.PythonVariableNameLogTrace, (Action<object?>)LogTrace);
            runScope.SetVariable(Strings.PythonVariableNameLogWarning, (Action<object?>)LogWarning);

            // import common functions
            engine.Execute(Strings.PythonImportCommonFunctionsStatements, runScope);
            
            // execute
            if (!this.ScriptManager.BeginScriptContext())
                throw new ScriptException(Strings.ConcurrentScriptExecutionFailed, -1, -1, null);
            // EndScriptContext in the finally block is reached only after BeginScriptContext has
            // succeeded; a refusal throws before this try.
            try
            {
                // set variables
                runScope.SetVariable(Strings.PythonVariableNameCancellationToken, cancellationToken);
                runScope.SetVariable(Strings.PythonVariableNameContext, context);

                // reset shared variables
                runScope.SetVariable(Strings.PythonVariableNameResult, null);
                runScope.SetVariable(Strings.PythonVariableNameException, null);

                // execute script
                compiledCode.Execute(runScope);
            }
            finally
            {
                this.ScriptManager.EndScriptContext();
            }

            // check exception
            object? pythonException = runScope.GetVariable(Strings.PythonVariableNameException);
            // A non-null value means the script stored a Python exception instead of letting it
            // escape.
            if (pythonException is not null)
            {
                var operations = engine.Operations;
                object? traceback = operations.GetMember(pythonException, Strings.PythonExceptionTracebackMemberName);
                if (traceback is null)
                    throw new ScriptException((string)operations.InvokeMember(pythonException, Strings.PythonExceptionMessageMethodName), -1, -1);
                object? nextTraceback = operations.GetMember(traceback, Strings.PythonTracebackNextMemberName);
                // The loop follows the next links to the last traceback frame, which holds the
                // innermost line.
                while (nextTraceback is not null)
                {
                    traceback = nextTraceback;
                    nextTraceback = operations.GetMember(traceback, Strings.PythonTracebackNextMemberName);
                }
                throw new ScriptException((string)operations.InvokeMember(pythonException, Strings.PythonExceptionMessageMethodName), (int)operations.Subtract(operations.GetMember(traceback, Strings.PythonTracebackLineNumberMemberName), this.sourceStartLine), -1);
            }

            // complete
            return runScope.GetVariable(Strings.PythonVariableNameResult);
        }
        catch (Exception ex)
        {
            // ScriptExceptions, including the ones built above, pass through unchanged; any other
            // exception is wrapped with its message and line -1.
            if (ex is ScriptException)
                throw;
            throw new ScriptException(ex.Message, -1, -1, ex);
        }
    }


    /// <inheritdoc/>
    public override ScriptBase Share()
    {
        // The copy shares the wrapped source and line counts but not the compiled code or the
        // gathered imports.
        this.VerifyDisposed();
        return new PythonScriptContext(this);
    }
}

/*
 * Compiles C# script source into an in-memory assembly with Roslyn and runs it with a per-run
 * globals object. CompileCore gathers imports and metadata references, puts generated using lines
 * before the user's source, and emits bytes with embedded debug information. It maps diagnostics
 * back to the user's own line numbers and keeps the bytes and line offset only when no error is
 * reported. ExecuteCore then loads those bytes into a collectible load context under a lock, finds
 * the submission factory and invokes it with a RoslynBasedScriptGlobals built for the configured
 * context type. Runtime exceptions are rethrown as ScriptException with a line taken from the
 * stack trace and shifted by the same offset.
 */
using App.Scripting;
using CybeLor.AppSuite.Scripting;
using CybeLor.Collections;
using CybeLor.Logging;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CybeLor.AppSuite.Scripting
{
    /// <summary>
    /// Script for native compilation.
    /// </summary>
    partial class RoslynBasedScriptImpl : ScriptBase
    {
        // Static fields.
        [ThreadStatic]
        static MemoryStream? assemblyByteMemoryStream;
        /// <summary>
        /// Created lazily once in ExecuteCore under a type-wide lock and then shared by every
        /// instance on every thread.
        /// </summary>
        static volatile Regex? errStackTraceRegex;

        // Fields.
        byte[]? compiledBytecode;
        /// <summary>
        /// Serializes LoadAssembly, so concurrent ExecuteCore calls on one instance do not each
        /// create a load context or load the same bytes twice.
        /// </summary>
        readonly object impLock = new();
        /// <summary>
        /// The assembly, its context and the run method are held weakly, so they can be collected
        /// while unused; LoadAssembly then reloads them from compiledBytecode.
        /// </summary>
        volatile WeakReference<Assembly>? loadedAssembly;
        volatile WeakReference<AssemblyLoadContext>? loadedAssemblyContext;
        /// <summary>
        /// Number of lines put before the user's source in the last successful compile; ExecuteCore
        /// subtracts it from stack-trace line numbers.
        /// </summary>
        volatile int scriptLineOffset;
        /// <summary>
        /// Cleared by LoadAssembly whenever it loads anew, so it never points into an earlier
        /// assembly.
        /// </summary>
        volatile WeakReference<MethodInfo>? scriptRunMethod;
        /// <summary>
        /// Keeps the public constructors that Activator.CreateInstance needs in ExecuteCore when
        /// the app is trimmed.
        /// </summary>
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods)]
        readonly Type scriptRunnerType;

        // Collectible assembly load context.
        class CollectibleAssemblyLoadContext : AssemblyLoadContext
        {
            // Constructor.
            public CollectibleAssemblyLoadContext() : base(true)
            { }
            /// <summary>
            /// Returning null lets every dependency of the script assembly resolve through the
            /// default load context; the base(true) call makes this context collectible so Unload
            /// can release it.
            /// </summary>
            protected override Assembly? Load(AssemblyName assemblyName) => null;
        }
        
        /// <summary>
        /// Initialize new <see cref="RoslynBasedScriptImpl"/> instance.
        /// </summary>
        /// <param name="manager">Manager.</param>
        /// <param name="language">Language.</param>
        /// <param name="source">Source.</param>
        /// <param name="isTemplate">True if <paramref name="source"/> serves as a tempalte of script.</param>
        /// <param name="options">Script options.</param>
        public RoslynBasedScriptImpl(ScriptManagerImpl manager, ScriptLanguage language, string source, bool isTemplate, ScriptOptions options) : base(manager, language, source, isTemplate, options)
        {
            // Falls back to IContext when no context type is set; the globals type is closed over
            // this type, so scripts see a Context property of exactly that type.
            var contextType = options.ContextType ?? typeof(IContext);
            this.scriptRunnerType = typeof(RoslynBasedScriptGlobals<>).MakeGenericType(contextType);
        }

        /// <summary>
        /// Initialize new <see cref="RoslynBasedScriptImpl"/> as shared copy.
        /// </summary>
        /// <param name="copy">Source.</param>
        RoslynBasedScriptImpl(RoslynBasedScriptImpl copy) : base(copy)
        {
            // The copy shares the same byte array and offset but no loaded assembly, context or
            // method, so it loads its own assembly on its first run.
            this.compiledBytecode = copy.compiledBytecode;
            this.scriptLineOffset = copy.scriptLineOffset;
            this.scriptRunnerType = copy.scriptRunnerType;
        }

        // Compile script.
        protected override IList<ICompilationResult> CompileCore(CancellationToken cancellationToken)
        {
            // prepare namespaces and types
            var compilationNamespaces = new HashSet<string>().Also(this.SetupCompilationNamespaces);
            // Each type here becomes a using-static and alias line in front of the script, and its
            // assembly is added as a reference below.
            var compilationTypes = new HashSet<Type>().Also(this.SetupCompilationTypes);
            // Filled only as each matching reference file is found; diagnostics with these ids are
            // dropped when results are collected.
            var ignoredDiagnosticIds = new HashSet<string>();

            // check assemblies
            var asmRefs = new List<MetadataReference>(Microsoft.CodeAnalysis.Scripting.ScriptOptions.Default.MetadataReferences).Also((mutableAsmRefs) =>
            {
                // Assemblies without a file location cannot be referenced by file, so they are
                // logged and skipped rather than failing the compile.
                void AddAssemblies(ISet<System.Reflection.Assembly> asmSet)
                {
                    foreach (var asm in asmSet)
                    {
                        var asmFileName = asm.Location;
                        if (!string.IsNullOrEmpty(asmFileName))
                        {
                            mutableAsmRefs.Add(MetadataReference.CreateFromFile(asmFileName));
                            continue;
                        }
                        this.Logger.LogError($"Unable to detech directory of {asm.FullName}");
                    }
                }
                // When the process runs under the dotnet launcher, the launcher's directory is not
                // the app's, so the app assembly's directory is used instead. For example, a
                // process file "/usr/bin/dotnet" takes the else branch. The "dotnet" check is
                // case-sensitive, the "dotnet.exe" check is not.
                var processFileName = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName;
                string? dir = null;
                if (!string.IsNullOrEmpty(processFileName) && !processFileName.EndsWith("dotnet") && !processFileName.EndsWith("dotnet.exe", true, System.Globalization.CultureInfo.InvariantCulture))
                    dir = Path.GetDirectoryName(processFileName);
                else
                {
                    var asmLocation = this.Application.Assembly.Location;
                    if (!string.IsNullOrEmpty(asmLocation))
                        dir = Path.GetDirectoryName(asmLocation);
                    else
                        this.Logger.LogError($"Unable to detech directory of {this.Application.Assembly.FullName}");
                }
                // Each file found here is added on top of the default references, and its
                // diagnostic ids are suppressed only when that file exists; a missing directory
                // adds none of them.
                if (!string.IsNullOrEmpty(dir))
                {
                    var filePath = Path.Combine(dir, "System.Private.CoreLib.dll");
                    if (File.Exists(filePath))
                    {
                        mutableAsmRefs.Add(MetadataReference.CreateFromFile(filePath));
                        ignoredDiagnosticIds.Add("CS0518");
                        ignoredDiagnosticIds.Add("CS1729");
                    }
                    filePath = Path.Combine(dir, "System.Runtime.dll");
                    if (File.Exists(filePath))
                    {
                        mutableAsmRefs.Add(MetadataReference.CreateFromFile(filePath));
                        ignoredDiagnosticIds.Add("CS1752");
                    }
                    filePath = Path.Combine(dir, "netstandard.dll");
                    if (File.Exists(filePath))
                    {
                        mutableAsmRefs.Add(MetadataReference.CreateFromFile(filePath));
                        ignoredDiagnosticIds.Add("CS1703");
                        ignoredDiagnosticIds.Add("CS1704");
                    }
                    // The CybeLor import is added only when the core library exists, and the
                    // application library is only probed in that case.
                    filePath = Path.Combine(dir, "CybeLor.AppBase.Core.dll");
                    if (File.Exists(filePath))
                    {
                        mutableAsmRefs.Add(MetadataReference.CreateFromFile(filePath));
                        compilationNamespaces.Add("CybeLor");
                        filePath = Path.Combine(dir, "CybeLor.AppBase.Application.dll");
                        if (File.Exists(filePath))
                            mutableAsmRefs.Add(MetadataReference.CreateFromFile(filePath));
                    }
                    filePath = Path.Combine(dir, "Microsoft.Extensions.Logging.Abstractions.dll");
                    if (File.Exists(filePath))
                    {
                        mutableAsmRefs.Add(MetadataReference.CreateFromFile(filePath));
                        ignoredDiagnosticIds.Add("MEL0001");
                    }
                }
                else
                    this.Logger.LogError("Unable to find framework directory");
                // Explicitly referenced assemblies go in first; the loop below skips types whose
                // assembly is in that set.
                var referencedAsms = this.Options.ReferencedAssemblies;
                if (referencedAsms != null)
                    AddAssemblies(referencedAsms);
                foreach (var type in compilationTypes)
                {
                    var asm = type.Assembly;
                    if (referencedAsms?.Contains(asm) != true)
                    {
                        var asmFileName = asm.Location;
                        if (!string.IsNullOrEmpty(asmFileName))
                            mutableAsmRefs.Add(MetadataReference.CreateFromFile(asmFileName));
                        else
                            this.Logger.LogError($"Unable to get file of assembly {type.FullName} to reference");
                    }
                }
            });

            // create options
            var scriptOptions = Microsoft.CodeAnalysis.Scripting.ScriptOptions.Default.AddImports(compilationNamespaces).WithAllowUnsafe(false).WithReferences(asmRefs);

            // check cancellation
            if (cancellationToken.IsCancellationRequested)
                throw new TaskCanceledException();

            // append code
            var scriptCode = this.Source;
            // Local copy shadows the field, which is updated only when the compile has no error.
            var scriptLineOffset = 0;
            var codeBuilder = new StringBuilder();
            if (compilationTypes.IsNotEmpty())
                AppendImports(compilationTypes, codeBuilder);
            if (codeBuilder.Length > 0)
            {
                scriptLineOffset = 1;
                for (int i = codeBuilder.Length - 1; i >= 0; --i)
                {
                    if (codeBuilder[i] == '\n')
                        ++scriptLineOffset;
                }
                codeBuilder.AppendLine();
            }
            codeBuilder.Append(scriptCode);
            // Counts the user's own lines, so diagnostics that fall past the script can be dropped
            // below. A source without '\n' counts as one line.
            var scriptLineCount = 1;
            for (int i = scriptCode.Length - 1; i >= 0; --i)
            {
                if (scriptCode[i] == '\n')
                    ++scriptLineCount;
            }

            // create script
            var scriptObj = this.Language switch
            {
                ScriptLanguage.CSharp10OrEarlier => Microsoft.CodeAnalysis.CSharp.Scripting.CSharpScript.Create<object?>(codeBuilder.ToString(), scriptOptions.WithLanguageVersion(Microsoft.CodeAnalysis.CSharp.LanguageVersion.CSharp10), globalsType: this.scriptRunnerType),
                ScriptLanguage.CSharp11OrLater => Microsoft.CodeAnalysis.CSharp.Scripting.CSharpScript.Create<object?>(codeBuilder.ToString(), scriptOptions.WithLanguageVersion(Microsoft.CodeAnalysis.CSharp.LanguageVersion.CSharp14), globalsType: this.scriptRunnerType),
                _ => throw new ArgumentException($"Unsupported {this.Language}.")
            };

            // check cancellation
            if (cancellationToken.IsCancellationRequested)
                throw new TaskCanceledException();

            // prepare stream
            assemblyByteMemoryStream ??= new MemoryStream();

            // compile
            var compilation = scriptObj.GetCompilation();
            // Assigned inside the lambda; stays null only if the emit never ran.
            Microsoft.CodeAnalysis.Emit.EmitResult? emitResult = null;
            // The thread-static stream is reused per thread: it is emptied before emitting and
            // ToArray copies the bytes out so the stream can be reset afterwards.
            var bytecode = assemblyByteMemoryStream.Let(stream =>
            {
                stream.SetLength(0);
                // Embedded debug information gives stack frames of script code line numbers, which
                // ExecuteCore reads back to locate runtime errors.
                var emitOptions = new Microsoft.CodeAnalysis.Emit.EmitOptions(debugInformationFormat: Microsoft.CodeAnalysis.Emit.DebugInformationFormat.Embedded);
                emitResult = compilation.Emit(stream, options: emitOptions, cancellationToken: cancellationToken);
                return stream.ToArray();
            });
            // Empties the shared stream again so it does not keep this assembly's bytes until the
            // next compile on the thread.
            assemblyByteMemoryStream.SetLength(0);
            if (emitResult == null)
                return [new CompilationResult(CompilationResultType.Error, "Unknown reason.", -1, -1)];

            // get diagnostics
            var compilationDiags = emitResult.Diagnostics;

            // check cancellation
            if (cancellationToken.IsCancellationRequested)
                throw new TaskCanceledException();

            // collect results
            var hasError = false;
            var results = new List<ICompilationResult>().Also(it =>
            {
                // Diagnostics are kept in Roslyn's order; suppressed ones, CS1998 and the ids
                // gathered above are skipped.
                foreach (var diag in compilationDiags)
                {
                    // ignore specific warning
                    if (diag.IsSuppressed || diag.Id == "CS1998" || ignoredDiagnosticIds.Contains(diag.Id))
                        continue;

                    // check type of compilation diagnostics
                    var type = diag.Severity switch
                    {
                        Microsoft.CodeAnalysis.DiagnosticSeverity.Error => CompilationResultType.Error,
                        Microsoft.CodeAnalysis.DiagnosticSeverity.Warning => CompilationResultType.Warning,
                        _ => CompilationResultType.Info
                    };
                    // The id is kept at the front of the message, so a result can be traced to its
                    // compiler diagnostic.
                    var message = $"{diag.Id}: {diag.GetMessage(System.Globalization.CultureInfo.CurrentCulture)}";

                    // get error line
                    int errorLine = -1, errorColumn = -1;
                    int endErrorLine = -1, endErrorColumn = -1;
                    diag.Location.Let(diagLocation =>
                    {
                        if (diagLocation == Microsoft.CodeAnalysis.Location.None)
                            return;
                        if (diagLocation.Kind == Microsoft.CodeAnalysis.LocationKind.SourceFile)
                        {
                            diagLocation.GetLineSpan().Let(sourceLocation =>
                            {
                                sourceLocation.StartLinePosition.Let(linePos =>
                                {
                                    errorLine = linePos.Line + 1;
                                    errorColumn = linePos.Character;
                                    if (errorLine > scriptLineOffset)
                                        errorLine -= scriptLineOffset;
                                    else
                                    {
                                        errorLine = 1;
                                        errorColumn = 0;
                                    }
                                });
                                sourceLocation.EndLinePosition.Let(linePos =>
                                {
                                    // The end is mapped the same way as the start; the drop check
                                    // below compares this mapped end with the user's line count.
                                    endErrorLine = linePos.Line + 1;
                                    endErrorColumn = linePos.Character;
                                    if (endErrorLine > scriptLineOffset)
                                        endErrorLine -= scriptLineOffset;
                                    else
                                    {
                                        endErrorLine = 1;
                                        endErrorColumn = 0;
                                    }
                                });
                            });
                        }
                    });
                    // Drops diagnostics whose end lies past the user's last line. Diagnostics
                    // without a source location keep -1 and are never dropped here.
                    if (endErrorLine > scriptLineCount)
                        continue;

                    // add result
                    it.Add(new CompilationResult(type, message, errorLine, errorColumn, endErrorLine, endErrorColumn));
                    // Only errors block saving the bytecode; warnings and info results are
                    // returned but do not set the flag.
                    if (type == CompilationResultType.Error)
                        hasError = true;
                }
            });
            // On error the previously saved bytecode and offset stay in place, so a later run uses
            // the last successful compile.
            if (!hasError)
            {
                // save bytecode
                this.compiledBytecode = bytecode;
                this.scriptLineOffset = scriptLineOffset;

                // force GC
                GC.Collect();
                // Runs after the new bytes are stored and blocks until pending finalizers have
                // finished.
                GC.WaitForPendingFinalizers();
            }

            // complete
            return results;
        }
        
        // Append import lines according to language.
        void AppendImports(ISet<Type> types, StringBuilder codeBuilder)
        {
            // Both C# languages produce imports; any other language leaves the builder empty,
            // which keeps the line offset at 0.
            switch (this.Language)
            {
                case ScriptLanguage.CSharp10OrEarlier:
                case ScriptLanguage.CSharp11OrLater:
                    foreach (var type in types)
                    {
                        var @namespace = type.Namespace;
                        if (string.IsNullOrEmpty(@namespace))
                            continue;
                        // The newline goes between entries, not after the last one; CompileCore
                        // adds the final line break itself.
                        if (codeBuilder.Length > 0)
                            codeBuilder.AppendLine();
                        // Produces "using static Namespace.Type; using Type = Namespace.Type;", so
                        // both the type and its static members are usable by simple name. Types
                        // without a namespace are skipped because this form needs one.
                        codeBuilder.AppendFormat("using static {1}.{0}; using {0} = {1}.{0};", type.Name, @namespace);
                    }
                    break;
            }
        }

        // Dispose.
        protected override void Dispose(bool disposing)
        {
            // Unloads the context only if it is still alive, then drops every cached reference so
            // the collectible assembly can be freed.
            base.Dispose(disposing);
            if (this.loadedAssemblyContext?.TryGetTarget(out var loadContext) == true)
                loadContext.Unload();
            this.compiledBytecode = null;
            this.loadedAssemblyContext = null;
            this.loadedAssembly = null;
            this.scriptRunMethod = null;
        }

        // Name of logger category.
        protected override string GetDisplayName() => "RoslynBasedScript";

        // Run script.
        protected override object? ExecuteCore(IContext context, CancellationToken cancellationToken)
        {
            // load assembly
            Exception? loadException = null;
            // impLock is passed to LoadAssembly through the Lock helper; a load failure comes back
            // through loadException.
            var assembly = this.impLock.Lock(lockObj => this.LoadAssembly(lockObj, ref loadException));
            if (assembly == null)
            {
                // The logged load exception becomes the inner exception of the thrown one.
                throw new Exception(this.Application.GetStringNonNull("CannotOpenProgram", ""), loadException);
            }

            // create runner
            var runner = Activator.CreateInstance(this.scriptRunnerType, this.Application, context, cancellationToken);

            // get run method
            MethodInfo? method = null;
            // Reuses the cached factory while its weak target is alive; otherwise the exported
            // types of the loaded assembly are scanned.
            if (this.scriptRunMethod?.TryGetTarget(out method) != true)
            {
                foreach (var type in assembly.ExportedTypes)
                {
                    // Script code is compiled into the submission type, whose factory takes the
                    // submission array (globals first) and runs the script.
                    if (type.Name == "Submission#0")
                    {
                        method = type.GetMethod("<Factory>", BindingFlags.Static | BindingFlags.Public);
                        break;
                    }
                }
                if (method == null)
                    throw new ScriptException(this.Application.GetStringNonNull("RunnerOfScriptNotFound", ""), -1, -1, null);
                // Cached weakly, so it is looked up again after collection or after a new load
                // clears it.
                this.scriptRunMethod = new(method);
            }

            // build submission array
            var parameters = new object?[2];
            // Slot 0 carries the globals object for this run; slot 1 is left null.
            parameters[0] = runner;

            // begin script context
            if (!this.ScriptManager.BeginScriptContext())
                throw new ScriptException("Failed to begin script context.", -1, -1, null);
            // The context is begun before the try, so the finally ends it only when beginning
            // succeeded.
            try
            {
                // run script
                if (method!.Invoke(null, [parameters]) is Task<object?> scriptTask)
                    return scriptTask.ConfigureAwait(false).GetAwaiter().GetResult();
                // A factory that does not return Task<object?> is reported the same way as a
                // missing runner.
                throw new ScriptException(this.Application.GetStringNonNull("RunnerOfScriptNotFound", ""), -1, -1, null);
            }
            catch (Exception ex)
            {
                // Reflection invocation wraps what the script throws, so one level is unwrapped to
                // report the script's own message and stack trace.
                if (ex.InnerException != null)
                    ex = ex.InnerException;
                using var stackTraceStringReader = new StringReader(ex.StackTrace ?? "");
                var errLine = stackTraceStringReader.ReadLine();
                var errPosition = -1;
                lock (typeof(RoslynBasedScriptImpl))
                {
                    errStackTraceRegex ??= new Regex(@" in :line (?<line>\d+)", RegexOptions.Compiled);
                }
                // Scans the stack trace top-down and stops at the first frame of script code, which
                // has no file name. If none matches, the position stays -1.
                while (errLine != null)
                {
                    var match = errStackTraceRegex.Match(errLine);
                    if (match.Success)
                    {
                        errPosition = int.Parse(match.Groups["line"].Value) - this.scriptLineOffset;
                        break;
                    }
                    errLine = stackTraceStringReader.ReadLine();
                }
                // Only a line is recovered from the stack trace; the column is always -1.
                throw new ScriptException(ex.Message, errPosition, -1, ex);
            }
            finally
            {
                // Runs on success and on any exception, pairing every successful
                // BeginScriptContext.
                this.ScriptManager.EndScriptContext();
            }
        }

        // Share.
        public override ScriptBase Share() => new RoslynBasedScriptImpl(this);

        // Load compiled assembly.
        Assembly? LoadAssembly(object lockObj, ref Exception? loadException)
        {
            // check state
            if (this.loadedAssembly?.TryGetTarget(out var assembly) == true)
                return assembly;
            // A fresh load follows, so any cached method belongs to a previous assembly and must
            // be looked up again.
            this.scriptRunMethod = null;

            // prepare loader
            if (this.loadedAssemblyContext?.TryGetTarget(out var loadContext) != true)
            {
                // A live context is reused, so when only the assembly has been collected the bytes
                // are loaded again into the same context.
                loadContext = new CollectibleAssemblyLoadContext();
                this.loadedAssemblyContext = new(loadContext);
            }

            // load assembly
            try
            {
                // Relies on an earlier successful compile; with no bytecode the stream constructor
                // throws, which is logged and returned as a null assembly.
                using var byteMemoryStream = new MemoryStream(this.compiledBytecode!);
                assembly = loadContext.LoadFromStream(byteMemoryStream);
                // Caches the assembly weakly; later runs return it directly until it is collected
                // or Dispose clears it.
                this.loadedAssembly = new(assembly);
                return assembly;
            }
            catch (Exception ex)
            {
                this.Logger.LogError(ex, "Script failed to load assembly from bytecode");
                loadException = ex;
                return null;
            }
        }
    }


    /// <summary>
    /// Generic script runner.
    /// </summary>
    public class RoslynBasedScriptGlobals<TContext> where TContext : IContext
    {
        /// <summary>
        /// Initialize new <see cref="RoslynBasedScriptGlobals{TContext}"/> instance.
        /// </summary>
        /// <param name="app">Application.</param>
        /// <param name="context">Context.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public RoslynBasedScriptGlobals(IAppSuiteApplication app, TContext context, CancellationToken cancellationToken)
        {
            Diagnostics.Guard.VerifyInternalCall();
            this.App = new Application(app);
            this.CancellationToken = cancellationToken;
            // Each run gets its own globals object, built in ExecuteCore from the application, the
            // caller's context and that run's token.
            this.Context = context;
        }

        /// <summary>
        /// Get application which is running the script.
        /// </summary>
        public IApplication App { get; }

        /// <summary>
        /// Get cancellation token of current running session.
        /// </summary>
        public CancellationToken CancellationToken { get; }

        /// <summary>
        /// Get context of program which running the script.
        /// </summary>
        public TContext Context { get; }

        /// <summary>
        /// Check whether cancellation has been requested or not.
        /// </summary>
        public bool IsCancellationRequested => this.CancellationToken.IsCancellationRequested;

        /// <summary>
        /// Check whether logs of given level are written or not.
        /// </summary>
        /// <param name="level">Level of log.</param>
        /// <returns>True if logs of the level are written.</returns>
        public bool IsLoggingLevelEnabled(LogLevel level) => this.Context.Logger.IsEnabled(level);

        /// <summary>
        /// Write error log.
        /// </summary>
        /// <param name="obj">Object to be written as error log.</param>
        public void LogError(object? obj) => this.Context.Logger.LogError("{obj}", obj);

        /// <summary>
        /// Write debug log.
        /// </summary>
        /// <param name="obj">Object to be written as debug log.</param>
        public void LogDebug(object? obj) => this.Context.Logger.LogDebug("{obj}", obj);

        /// <summary>
        /// Write info log.
        /// </summary>
        /// <param name="obj">Object to be written as info log.</param>
        public void LogInfo(object? obj) => this.Context.Logger.LogInformation("{obj}", obj);

        /// <summary>
        /// Write trace log.
        /// </summary>
        /// <param name="obj">Object to be written as trace log.</param>
        public void LogTrace(object? obj) => this.Context.Logger.LogTrace("{obj}", obj);

        /// <summary>
        /// Write warning log.
        /// </summary>
        /// <param name="obj">Object to be written as warning log.</param>
        public void LogWarning(object? obj) => this.Context.Logger.LogWarning("{obj}", obj);
    }
}

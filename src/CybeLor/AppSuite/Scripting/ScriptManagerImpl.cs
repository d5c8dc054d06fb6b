/*
 * Creates scripts for each supported language, saves and loads them as JSON, tracks how many are
 * running, and keeps a bounded in-memory queue of script log lines that readers can stream.
 * ScriptLogger sends each enabled entry both to the application logger and to AddScriptLog, which
 * appends a LogBlock to a singly linked list guarded by syncLock and wakes waiting readers.
 * ScriptLogReader walks that list through TryGetNextScriptLog, blocking until a new block arrives
 * or its cancellation source fires; each block's readerCount tells AddScriptLog whether the oldest
 * block can be reused or must be sealed and dropped. OnScriptRunningStarted and
 * OnScriptRunningCompleted adjust a counter and schedule runningTimer, which publishes
 * RunningScriptCount and ScriptRunningLoading through PropertyChanged. InitializeAsync has to run
 * after construction to hook culture and theme changes and install the styles and string resources
 * used by the script assemblies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using App.Scripting;
using Avalonia.Markup.Xaml.Styling;
using CybeLor.AppSuite.Controls;
using CybeLor.AppSuite.Diagnostics;
using CybeLor.AppSuite.Scripting.Testing;
using CybeLor.AppSuite.Testing;
using CybeLor.Configuration;
using CybeLor.Threading;
using CybeLor.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace CybeLor.AppSuite.Scripting
{
	/// <summary>
	/// Implementation of <see cref="IScriptManager"/>.
	/// </summary>
	public class ScriptManagerImpl : BaseApplicationObject<IAppSuiteApplication>, IScriptManager
	{
		// Constants.
		const int ScriptLogCapacity = 64;


		// Static fields.
		[ThreadStatic]
		static int traceScriptCount;


		// Fields.
		volatile int isRunningStateUpdateScheduled;
		/// <summary>
		/// Single log window; its Closed handler resets this to null so that OpenLogWindow creates
		/// a new window next time.
		/// </summary>
		ScriptLogWindowImpl? logWindow;
		/// <summary>
		/// Readers opened through OpenLogReaderAsync and not yet closed; the count is only used for
		/// logging.
		/// </summary>
		volatile int openedLogReaderCount;
		readonly ScheduledAction runningTimer;
		/// <summary>
		/// Changed with Interlocked by the start and completion callbacks; the timer copies it into
		/// RunningScriptCount.
		/// </summary>
		volatile int runningScriptCount;
		/// <summary>
		/// Number of LogBlock objects allocated; once it reaches ScriptLogCapacity (64)
		/// AddScriptLog stops growing the list and recycles or replaces the head instead.
		/// </summary>
		volatile int scriptLogCount;
		/// <summary>
		/// Guards the log list and is also the monitor that readers wait on and AddScriptLog
		/// pulses.
		/// </summary>
		readonly object syncLock = new object();
		/// <summary>
		/// Head of the list, the oldest retained block; null until the first log is added.
		/// </summary>
		volatile LogBlock? log;
		/// <summary>
		/// Tail of the list, where new blocks are appended.
		/// </summary>
		volatile LogBlock? lastLog;
		/// <summary>
		/// Last locale whose strings were loaded ("en", "ja-JP", "zh-TW" or "zh-CN"), used to skip
		/// reloading the same resource.
		/// </summary>
		string? scriptAssembliesUiCulture;
		IDisposable? scriptAssembliesUiCultureResourceToken;
		IDisposable? styleToken;
		
		
        /// <inheritdoc/>
        [RequiresUnreferencedCode("Load Avalonia resources dynamically.")]
        public ScriptManagerImpl(IAppSuiteApplication app) : base(app)
        {
	        // check state
	        Guard.VerifyInternalCall();
	        
	        // set instance
	        ScriptManagerImpl.Instance = this;
	        
	        // prepare
	        AspHelper.Prepare();
	        
	        // initialize APIs
	        InitializeBuiltInAssemblies();
	        
	        // create timer
	        this.runningTimer = new ScheduledAction(() =>
	        {
		        // update state
		        Interlocked.Exchange(ref this.isRunningStateUpdateScheduled, 0);
		        // The scheduled flag was cleared just above, before this read, so a start or
		        // completion from here on schedules another run instead of being lost.
		        var runningCount = this.runningScriptCount;
		        // Fraction of script execution threads that are busy. For example, 4 busy out of a
		        // maximum of 16 gives 0.25.
		        var scriptRunningLoading = (double)ScriptBase.executionTaskFactory.BusyThreadCount / ScriptBase.executionTaskFactory.MaximumConcurrencyLevel;
		        
		        // update properties
		        if (this.RunningScriptCount != runningCount)
		        {
			        // PropertyChanged is raised only when the value really changed.
			        this.RunningScriptCount = runningCount;
			        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RunningScriptCount)));
		        }
		        // Changes under 0.01 are ignored; for example, going from 0.25 to 0.255 keeps 0.25
		        // and raises nothing.
		        if (Math.Abs(this.ScriptRunningLoading - scriptRunningLoading) >= 0.01)
		        {
			        this.ScriptRunningLoading = scriptRunningLoading;
			        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ScriptRunningLoading)));
		        }
		        
		        // check whether running scripts exists or not
		        if (runningCount > 0 || scriptRunningLoading >= 0.01)
			        this.runningTimer.Schedule(1000);
	        }, false);
        }


        // Add log into script log queue.
        void AddScriptLog(string log)
        {
	        lock (this.syncLock)
	        {
		        LogBlock block;
		        // With 64 blocks in use, the oldest block is detached and the head moves to its
		        // successor, so the count stays at 64.
		        if (this.scriptLogCount >= ScriptLogCapacity && this.log is not null)
		        {
			        block = this.log.Let(it =>
			        {
				        this.log = it.next;
				        // The detached block becomes a tail, either as the new block itself or as
				        // a sealed block that readers must leave.
				        it.next = null;
				        // No reader holds the block, so it is reused in place with the new text
				        // instead of allocating.
				        if (it.readerCount == 0)
				        {
					        it.text = log;
					        return it;
				        }
				        // A reader still sits on this block; sealing it sends that reader back to
				        // the head in TryGetNextScriptLog, and a fresh block takes its place.
				        it.isSealed = true;
				        return new LogBlock()
				        {
					        text = log,
				        };
			        });
		        }
		        else
		        {
			        block = new LogBlock()
			        {
				        text = log,
			        }.Also(_ =>
			        {
				        // The count grows only in this branch, so it never exceeds
				        // ScriptLogCapacity.
				        Interlocked.Increment(ref this.scriptLogCount);
			        });
		        }
		        if (this.lastLog is not null)
		        {
			        this.lastLog.next = block;
		        }
		        this.lastLog = block;
				// The first block ever added is both head and tail.
				if (this.log is null)
				{
					this.log = block;
				}
                // Wakes every thread blocked in TryGetNextScriptLog so it can pick up the new
                // block.
                Monitor.PulseAll(this.syncLock);
            }
        }


        // Begin script running context.
        internal bool BeginScriptContext()
        {
	        // traceScriptCount is thread-static, so it counts contexts begun on this thread only,
	        // and it is raised only when AspHelper accepted the begin.
	        if (AspHelper.TryBeginScriptContext())
	        {
		        ++traceScriptCount;
		        return true;
	        }
	        return false;
        }


        /// <inheritdoc/>
        public IScript CreateScript(ScriptLanguage language, string source, ScriptOptions options) =>
	        this.CreateScript(language, source, false, options);


        // Create script.
        IScript CreateScript(ScriptLanguage language, string source, bool isTemplate, ScriptOptions options)
        {
	        // Blank source gives an EmptyScript for any language, so an unsupported language only
	        // throws when there is real source.
	        if (string.IsNullOrWhiteSpace(source))
		        return this.CreateEmptyScript(language);
	        // Python2 and Python3 share PythonScriptContext. Any language not listed throws.
	        return language switch
	        {
		        ScriptLanguage.Python2 or
		        ScriptLanguage.Python3 => new A.PythonScriptContext(this, language, source, isTemplate, options),
		        ScriptLanguage.JavaScript => new JintScript(this, source, isTemplate, options),
		        ScriptLanguage.CSharp => new RoslynBasedScriptImpl(this, language, source, isTemplate, options),
		        _ => throw new ArgumentException($"Unsupported language: {language}.")
	        };
        }


        // Create empty script of given language.
        IScript CreateEmptyScript(ScriptLanguage language) =>
	        new EmptyScript(this.Application, language);


        /// <summary>
		/// Create an instance of <see cref="ILogger"/> to record script log.
		/// </summary>
		/// <param name="name">Name of logger.</param>
		/// <returns>An instance of <see cref="ILogger"/>.</returns>
		public ILogger CreateScriptLogger(string name) =>
            new ScriptLogger(this, name);


        /// <inheritdoc/>
        public IScript CreateTemplateScript(ScriptLanguage language, string source, ScriptOptions options) =>
	        this.CreateScript(language, source, true, options);


	    // End script running context.
	    internal bool EndScriptContext()
	    {
		    // An end without a matching begin on this thread, or one AspHelper rejects, ends the
		    // process through FailFast; false comes back only when FailFast was posted and has not
		    // run yet.
		    if (traceScriptCount > 0)
		    {
			    --traceScriptCount;
				if (AspHelper.TryEndScriptContext())
					return true;
		    }
		    FailFast();
		    return false;
	    }


		/// <inheritdoc/>
		[RequiresUnreferencedCode("Load Avalonia resources dynamically.")]
		public Task InitializeAsync()
		{
			// observe application events
			this.Application.LoadingStrings += (_, cultureInfo) =>
			{
				// Re-selects the string resources; UpdateScriptAssembliesUiCulture returns early
				// when the locale did not change.
				this.UpdateScriptAssembliesUiCulture(cultureInfo);
			};
			((INotifyPropertyChanged)this.Application).PropertyChanged += (_, e) =>
			{
				// Only theme changes reload the style; other property changes are ignored.
				if (e.PropertyName == nameof(IAppSuiteApplication.EffectiveThemeMode))
					this.UpdateScriptAssembliesStyle(); 
			};
			
			// setup custom styles and resources
			this.Application.AddCustomResource(new ResourceInclude(new Uri("resm:CybeLor.AppSuite.Scripting.UI.Styles.ScriptAssemblies.axaml")) { Source = new Uri($"avares://CybeLor.AppSuite.Scripting/UI/Styles.xaml") });
			// The current theme and culture are applied once here because the handlers above fire
			// only on later changes.
			this.UpdateScriptAssembliesStyle();
			this.UpdateScriptAssembliesUiCulture(this.Application.CultureInfo);
			
			// register tests
			if (this.Application.IsTestingMode)
			{
				// Test cases are registered only when the application runs in testing mode.
				TestManager.Default.Let(it =>
				{
					it.AddTestCase(typeof(ApplicationAccessingTest));
					it.AddTestCase(typeof(ClrArrayAccessingTest));
					it.AddTestCase(typeof(ConcurrentCompilationTest));
					it.AddTestCase(typeof(ConcurrentExecutionTest));
					it.AddTestCase(typeof(ContextAccessingTest));
					it.AddTestCase(typeof(DefaultAssembliesTest));
					it.AddTestCase(typeof(ExtensionMethodsTest));
					it.AddTestCase(typeof(ImportNamespacesTest));
					it.AddTestCase(typeof(ImportTypesTest));
				});
			}
			
			// warm-up roslyn
			if (this.Application.Configuration.GetValueOrDefault(ConfigurationKeys.WarmUpRoslynEnvWhenLaunching))
			{
				// Compiles a one-line C# script on a background task; the task is not awaited, so
				// InitializeAsync completes at once and any failure only reaches the log.
				_ = Task.Run(async () =>
				{
					this.Logger.LogWarning("Prepare Roslyn env because configuration is enabled");
					try
					{
						using var script = new RoslynBasedScriptImpl(this, ScriptLanguage.CSharp, "System.Console.WriteLine(\"NameckDamn1234\");", false, default);
						await script.CompileAsync(CancellationToken.None);
					}
					catch (Exception ex)
					{
						this.Logger.LogError(ex, "Error occurred while warm-up Roslyn");
					}
					this.Logger.LogWarning("Roslyn prepared");
				}, CancellationToken.None);
			}
			
			// complete
			return Task.CompletedTask;
		}
		
		
		// Singleton.
		internal static ScriptManagerImpl? Instance
		{
			// Set by the constructor; a later instance replaces an earlier one.
			get;
			private set;
		}


		/// <summary>
		/// Task factory for I/O tasks.
		/// </summary>
		public TaskFactory IOTaskFactory { get; } = new FixedThreadsTaskFactory(1, true);
		
		
        // Initialize assemblies which builtin scripting APIs included.
        [RequiresUnreferencedCode("Load Avalonia resources dynamically.")]
        static void InitializeBuiltInAssemblies()
        {
	        // This is the assembly of the method that called InitializeBuiltInAssemblies, here the
	        // constructor; both API types must exist in it, or construction throws
	        // InternalStateCorruptedException.
	        var callingAssembly = Assembly.GetCallingAssembly();
	        VerifyTypeExists(callingAssembly, "CybeLor.AppSuite.Scripting.UI.StringApi");
	        VerifyTypeExists(callingAssembly, "CybeLor.AppSuite.Scripting.UI.FontApi");
        }


        /// <summary>
		/// Load <see cref="IScript"/> in JSON format.
		/// </summary>
		/// <param name="json">JSON data.</param>
		/// <param name="options">Options.</param>
		/// <returns><see cref="IScript"/> .</returns>
		/// <exception cref="JsonException">Failed to load scirpt from JSON data.</exception>
		public IScript LoadScript(JsonElement json, ScriptOptions options)
        {
	        // check state
            if (json.ValueKind != JsonValueKind.Object)
				throw new JsonException("Invalid JSON format for IScript.");

			// load properties
			var language = json.TryGetProperty(nameof(IScript.Language), out var valueJson)
				&& valueJson.ValueKind == JsonValueKind.String
				? valueJson.GetString()!.Let(it =>
				{
					// Short names written by SaveScript are mapped first; any other text goes to
					// Enum.Parse, which throws ArgumentException for unknown names. A missing or
					// non-string Language gives Python2.
					return it switch
					{
						"python" => ScriptLanguage.Python3,
						"javascript" => ScriptLanguage.JavaScript,
						"sharpscript" => ScriptLanguage.CSharp,
						_ => Enum.Parse<ScriptLanguage>(it ?? "Unknown")
					};
				})
				: ScriptLanguage.Python2;
			// Source is stored as Base64 of UTF-8 bytes; invalid Base64 makes Convert throw
			// FormatException.
			var source = json.TryGetProperty(nameof(IScript.Source), out valueJson)
				&& valueJson.ValueKind == JsonValueKind.String
				? Encoding.UTF8.GetString(Convert.FromBase64String(valueJson.GetString()!))
				: null;
            // Missing or blank source gives an EmptyScript and IsTemplate is not read.
            if (string.IsNullOrWhiteSpace(source))
				return this.CreateEmptyScript(language);
			// Only a JSON literal true marks a template; false, absent or any other kind counts as
			// false.
			var isTemplate = json.TryGetProperty(nameof(IScript.IsTemplate), out valueJson)
				&& valueJson.ValueKind == JsonValueKind.True;
			return this.CreateScript(language, source, isTemplate, options);
        }
		

        /// <inheritdoc/>
        protected override string LoggerCategoryName => "ScriptManager";


        // Crash application directly.
        static void FailFast()
        {
	        // When an application synchronization context exists, the crash is posted to it;
	        // otherwise the process ends right here.
	        if (IAppSuiteApplication.CurrentOrNull?.SynchronizationContext is { } syncContext)
		        syncContext.Post(() => Environment.FailFast("Invalid trace script state."));
	        else
		        Environment.FailFast("Invalid trace script state.");
        }


        // Called when opened log reader has been closed.
        void OnOpenedLogReaderClosed()
        {
	        lock (this.syncLock)
	        {
		        // The decrement happens under syncLock, so the count and the check below see the
		        // same value.
		        Interlocked.Decrement(ref this.openedLogReaderCount);
		        if (this.openedLogReaderCount <= 0)
			        this.Logger.LogInformation("Pulse lock of reader");
            }
        }


        // Called when when some scripts completed.
        internal void OnScriptRunningCompleted()
        {
	        Interlocked.Decrement(ref this.runningScriptCount);
	        // Only the first caller since the last timer run reschedules; for example, ten
	        // completions in a burst lead to one state update 300 ms later.
	        if (Interlocked.Exchange(ref this.isRunningStateUpdateScheduled, 1) == 0)
		        this.runningTimer.Reschedule(300);
        }


        // Called when some scripts start.
        internal void OnScriptRunningStarted()
        {
	        Interlocked.Increment(ref this.runningScriptCount);
	        // Same scheduling rule as in OnScriptRunningCompleted: a burst of starts triggers one
	        // update.
	        if (Interlocked.Exchange(ref this.isRunningStateUpdateScheduled, 1) == 0)
		        this.runningTimer.Reschedule(300);
        }


        /// <inheritdoc/>
        public Task<TextReader> OpenLogReaderAsync(CancellationToken cancellationToken)
        {
	        lock (this.syncLock)
	        {
		        Interlocked.Increment(ref this.openedLogReaderCount);
		        this.Logger.LogInformation("Opened an reader of script log");
		        // The reader starts at the current head, and raising that head's readerCount keeps
		        // AddScriptLog from reusing it while the reader sits on it.
		        if (this.log is not null)
			        Interlocked.Increment(ref this.log.readerCount);
		        // With no log yet the reader gets null and waits for the first block when it
		        // reads.
		        return Task.FromResult<TextReader>(new ScriptLogReader(this, this.log));
	        }
        }


        /// <inheritdoc/>
        public void OpenLogWindow()
        {
	        // check state
	        this.VerifyAccess();
	        
	        // open log window
	        if (this.logWindow is null)
	        {
		        this.logWindow = new ScriptLogWindowImpl().Also(it =>
		        {
			        // Clearing the field on close lets the next call create a new window.
			        it.Closed += (_, _) => this.logWindow = null;
			        it.ShowInTaskbar = true;
			        it.Topmost = true;
		        });
		        // An existing window is brought to the front instead of opening a second one.
		        this.logWindow.Show();
	        }
	        else
		        this.logWindow.ActivateAndBringToFront();
        }


        // Called when reading log by reader completed.
        void OnReadingScriptLog(LogBlock? log)
        {
	        // Null means the reader never held a block, so there is no count to release.
	        if (log is null)
		        return;
	        lock (this.syncLock)
	        {
				Interlocked.Decrement(ref log.readerCount);
			}
        }


        /// <inheritdoc/>
        public int RunningScriptCount { get; private set; }


        /// <inheritdoc/>
		public double ScriptRunningLoading { get; private set; }


        /// <inheritdoc/>
        public event PropertyChangedEventHandler? PropertyChanged;


        /// <inheritdoc/>
        public void SaveScript(IScript script, Utf8JsonWriter writer)
        {
	        writer.WriteStartObject();
			// Python3, JavaScript and CSharp get short names; Python2 is written as "Python2",
			// which LoadScript parses back through Enum.Parse.
			writer.WriteString(nameof(IScript.Language), script.Language.Let(it =>
			{
				return it switch
				{
					ScriptLanguage.Python3 => "python",
					ScriptLanguage.JavaScript => "javascript",
					ScriptLanguage.CSharp => "sharpscript",
					_ => it.ToString()
				};
			}));
            // Empty scripts are written without Source, so LoadScript returns an EmptyScript for
            // them.
            if (!script.IsEmpty)
				writer.WriteString(nameof(IScript.Source), Convert.ToBase64String(Encoding.UTF8.GetBytes(script.Source)));
            // IsTemplate is written only when true, matching LoadScript, which treats a missing
            // value as false.
            if (script.IsTemplate)
				writer.WriteBoolean(nameof(IScript.IsTemplate), true);
			writer.WriteEndObject();
		}


        // Either wait next log or get current log.
        bool TryGetNextScriptLog(LogBlock? currentLog, CancellationToken cancellationToken, [NotNullWhen(true)] out LogBlock? nextLog)
        {
	        // check state
	        nextLog = null;
	        if (cancellationToken.IsCancellationRequested)
		        return false;

	        // try to get log
            lock (this.syncLock)
            {
	            // No current block, or a sealed one that was evicted, means the reader restarts
	            // from the head, the oldest block still kept.
	            if (currentLog is null || currentLog.isSealed)
				{
					// wait
					nextLog = this.log;
					if (nextLog is not null)
					{
						// Every block handed out has its readerCount raised; the caller must
						// release it through OnReadingScriptLog.
						Interlocked.Increment(ref nextLog.readerCount);
						return true;
					}
					// Cancelling pulses the monitor so a blocked Wait wakes up; the callback takes
					// syncLock, so it runs only once this thread has released it inside Wait.
					using var cancellationTokenRegistration = cancellationToken.Register(() =>
					{
						lock (this.syncLock)
						{
							Monitor.PulseAll(this.syncLock);
						}
					});
					// Catches a cancellation that happened before the registration, so Wait is not
					// entered for a token that is already cancelled.
					if (cancellationToken.IsCancellationRequested)
						return false;
					while (true)
					{
						// Wait releases syncLock until a pulse from AddScriptLog or from
						// cancellation, then the loop checks again which of the two it was.
						Monitor.Wait(this.syncLock);
						if (cancellationToken.IsCancellationRequested)
							return false;
						nextLog = this.log;
						if (nextLog is not null)
						{
							Interlocked.Increment(ref nextLog.readerCount);
							return true;
						}
					}
				}
				else
				{
					// get next log
					nextLog = currentLog.next;
					// The successor already exists, so it is returned without waiting.
					if (nextLog is not null)
					{
						Interlocked.Increment(ref nextLog.readerCount);
						return true;
					}

					// wait
					using var cancellationTokenRegistration = cancellationToken.Register(() =>
					{
						lock (this.syncLock)
						{
							Monitor.PulseAll(this.syncLock);
						}
					});
					if (cancellationToken.IsCancellationRequested)
						return false;
					while (true)
					{
						Monitor.Wait(this.syncLock);
						if (cancellationToken.IsCancellationRequested)
							return false;
						// After each wake the same block's next is read again; AddScriptLog sets
						// it when it appends a block after this one.
						nextLog = currentLog.next;
						if (nextLog is not null)
						{
							Interlocked.Increment(ref nextLog.readerCount);
							return true;
						}
					}
				}
            }
        }


        // Update assembies for scripts according to Avalonia style.
        [RequiresUnreferencedCode("Load Avalonia resources dynamically.")]
        void UpdateScriptAssembliesStyle()
        {
	        // Releases the token from the previous call before adding the style for the current
	        // theme.
	        this.styleToken?.Dispose();
	        var app = this.Application;
			var scriptAssembliesStyle = new StyleInclude(new Uri("resm:CybeLor.AppSuite.Scripting.UI.Styles.ScriptAssemblies.axaml"))
			{
				Source = this.Application.EffectiveThemeMode == ThemeMode.Dark
						? new Uri("avares://CybeLor.AppSuite.Scripting/UI/Styles-Dark.xaml")
                        : new Uri("avares://CybeLor.AppSuite.Scripting/UI/Styles-Light.xaml")
			};
			// The token is kept so that the next theme change can release this style.
			this.styleToken = app.AddCustomStyle(scriptAssembliesStyle);
        }


        // Update assemblies for scripts to display string resources according to UI culture.
        [RequiresUnreferencedCode("Load Avalonia resources dynamically.")]
        void UpdateScriptAssembliesUiCulture(CultureInfo cultureInfo)
        {
	        // select string resource locale according to UI culture
	        var resourceLocale = cultureInfo.IsJapanese
		        ? "ja-JP"
		        : cultureInfo.IsChinese
			        ? cultureInfo.ChineseVariant == ChineseVariant.Traditional
				        ? "zh-TW"
				        : "zh-CN"
			        : "en";
	        
	        // check state
	        if (this.scriptAssembliesUiCulture == resourceLocale)
		        return;
	        
	        // update resource
	        this.scriptAssembliesUiCultureResourceToken?.Dispose();
	        // The resource file follows the locale; for example, Traditional Chinese loads
	        // Strings.zh-TW.axaml and any culture that is neither Japanese nor Chinese loads
	        // Strings.en.axaml.
	        var uiCultureResource = new ResourceInclude(new Uri("resm:CybeLor.AppSuite.Scripting.UI.Styles.ScriptAssemblies.axaml"))
	        {
		        Source = new Uri($"avares://CybeLor.AppSuite.Scripting/UI/Strings.{resourceLocale}.axaml")
	        };
	        this.scriptAssembliesUiCultureResourceToken = this.Application.AddCustomResource(uiCultureResource);
	        // Recorded only after the resource is added, so the early return above skips only a
	        // locale that is really loaded.
	        this.scriptAssembliesUiCulture = resourceLocale;
        }
        
        
        /// <inheritdoc/>
        public Task WaitForIOTaskCompletion() =>
	        this.IOTaskFactory.StartNew(() => { });
		
		
		// Ensure type exists in given assembly.
		internal static void VerifyTypeExists(Assembly assembly, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] string typeName)
		{
			// A missing type is reported as InternalStateCorruptedException instead of returning
			// false.
			if (assembly.GetType(typeName) == null)
				throw new InternalStateCorruptedException("Type not found in assembly.");
		}


		// Block of script log.
		class LogBlock
		{
			/// <summary>
			/// Set when the block is evicted while a reader still holds it; its next is then null,
			/// and readers jump back to the head.
			/// </summary>
			public volatile bool isSealed;
			public volatile string? text;
			public volatile LogBlock? next;
			/// <summary>
			/// Number of readers whose current block this is; AddScriptLog reuses an evicted block
			/// only when this is zero.
			/// </summary>
			public volatile int readerCount;
		}


		// Logger which records script log.
		class ScriptLogger : ILogger
		{
			// Fields.
			readonly ScriptManagerImpl scriptManager;
			readonly string name;
			readonly ILogger logger;

			// Constructor.
			public ScriptLogger(ScriptManagerImpl scriptManager, string name)
			{
				this.scriptManager = scriptManager;
				this.name = name;
				// Entries also go to an application logger whose category is "Script[" plus the
				// name.
				this.logger = this.scriptManager.Application.LoggerFactory.CreateLogger($"Script[{this.name}]");
			}

			/// <inheritdoc/>
			public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
			{
				// Entries disabled on the underlying logger reach neither the queue nor that
				// logger.
				if (!this.logger.IsEnabled(logLevel))
					return;
				// A queued line looks like "14:03:07.125 [Information] name: message", using local
				// time.
				this.scriptManager.AddScriptLog($"{DateTime.Now:HH:mm:ss.fff} [{logLevel}] {this.name}: {formatter(state, exception)}");
				this.logger.Log(logLevel, eventId, state, exception, formatter);
			}

			/// <inheritdoc/>
			public bool IsEnabled(LogLevel logLevel) =>
				this.logger.IsEnabled(logLevel);

			/// <inheritdoc/>
			public IDisposable? BeginScope<TState>(TState state) where TState : notnull =>
				this.logger.BeginScope(state);
		}


		// Reader of script log.
		class ScriptLogReader : TextReader
		{
			// Fields.
			readonly ScriptManagerImpl scriptManager;
			/// <summary>
			/// Block whose readerCount this reader holds; it is released when the reader moves on
			/// or closes.
			/// </summary>
			LogBlock? currentLog;
			/// <summary>
			/// Text that Read is consuming; null once the line and its newline have been returned.
			/// </summary>
			string? currentText;
			int position;
			volatile bool isClosed;
			/// <summary>
			/// The first ReadLine returns the starting block's own text before advancing to any
			/// later block.
			/// </summary>
			volatile bool isFirstRead;
			/// <summary>
			/// One source per ReadLine in progress; Close cancels them all so that blocked waits
			/// return.
			/// </summary>
			readonly List<CancellationTokenSource> cancellationTokenSources;

			// Constructor.
			public ScriptLogReader(ScriptManagerImpl scriptManager, LogBlock? currentLog)
			{
				this.scriptManager = scriptManager;
				this.currentLog = currentLog;
				this.isFirstRead = true;
				this.cancellationTokenSources = new List<CancellationTokenSource>(1);
			}

			/// <inheritdoc/>
			public override void Close()
			{
				lock (this)
				{
					// A second Close returns here, so the block and the reader count are released
					// only once.
					if (this.isClosed)
						return;
					this.isClosed = true;
					for (var i = this.cancellationTokenSources.Count - 1; i >= 0; --i)
						this.cancellationTokenSources[i].Cancel();
					this.cancellationTokenSources.Clear();
					this.scriptManager.OnReadingScriptLog(this.currentLog);
				}
				// Called after the reader's own lock is released, since this takes the manager's
				// syncLock.
				this.scriptManager.OnOpenedLogReaderClosed();
				base.Close();
			}

			/// <inheritdoc/>
			public override int Read()
			{
				// Returns the characters of the current line and then '\n'; for "ab" the calls
				// give 'a', 'b', '\n'. It never returns -1 and blocks while no log is available.
				while (true)
				{
					lock (this)
					{
						if (this.isClosed)
							throw new ObjectDisposedException(nameof(ScriptLogReader));
						var text = this.currentText;
						if (text is not null)
						{
							if (this.position < text.Length)
								return text[this.position++];
							this.currentText = null;
							this.position = 0;
							return '\n';
						}
					}
					// ReadLine fills currentText; its return value is not used here because the
					// loop reads from currentText.
					this.ReadLine();
				}
			}

			/// <inheritdoc/>
			public override string? ReadLine()
			{
				CancellationTokenSource cancellationTokenSource;
				lock (this)
				{
					if (this.isClosed)
						throw new ObjectDisposedException(nameof(ScriptLogReader));
					// After a partial Read, the rest of that line is returned; for example, once
					// Read returned 'a' from "abc", ReadLine returns "bc".
					if (this.position > 0 && this.currentText is not null)
					{
						var remainingText = this.currentText.Substring(this.position);
						this.currentText = null;
						this.position = 0;
						return remainingText;
					}
					// A fresh source is registered for each call so that Close can cancel this
					// particular wait.
					cancellationTokenSource = new CancellationTokenSource();
					this.cancellationTokenSources.Add(cancellationTokenSource);
				}
				while (true)
				{
					if (this.isFirstRead)
					{
						this.isFirstRead = false;
						lock (this)
						{
							// When the reader started without a head block, nothing is returned
							// here and the call waits for the first log.
							if (this.currentLog is not null)
							{
								this.currentText = this.currentLog.text;
								this.position = 0;
								this.cancellationTokenSources.Remove(cancellationTokenSource);
								return this.currentText;
							}
						}
					}
					if (this.scriptManager.TryGetNextScriptLog(this.currentLog, cancellationTokenSource.Token, out var nextLog))
					{
						// The hold on the previous block is released before switching to the next
						// one, which TryGetNextScriptLog has already counted.
						this.scriptManager.OnReadingScriptLog(this.currentLog);
						lock (this)
						{
							this.currentLog = nextLog;
							this.currentText = nextLog.text;
							this.position = 0;
							this.cancellationTokenSources.Remove(cancellationTokenSource);
							return this.currentText;
						}
					}
					// TryGetNextScriptLog returns false only on cancellation, which Close causes;
					// the closed check then ends the call with ObjectDisposedException.
					lock (this)
					{
						if (this.isClosed)
							throw new ObjectDisposedException(nameof(ScriptLogReader));
					}
				}
			}
		}
    }
}

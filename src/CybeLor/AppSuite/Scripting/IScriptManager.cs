using System;
using System.ComponentModel;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace CybeLor.AppSuite.Scripting;

/// <summary>
/// Manager of scripts.
/// </summary>
public interface IScriptManager : INotifyPropertyChanged
{
	/// <summary>
	/// Create script.
	/// </summary>
	IScript CreateScript(ScriptLanguage language, string source, ScriptOptions options);

	/// <summary>
	/// Create an instance of <see cref="ILogger"/> to record script log.
	/// </summary>
	ILogger CreateScriptLogger(string name);

	/// <summary>
	/// Create script which serves as a template.
	/// </summary>
	IScript CreateTemplateScript(ScriptLanguage language, string source, ScriptOptions options);

	/// <summary>
	/// Initialize the manager: resources, styles, tests and warm-up.
	/// </summary>
	Task InitializeAsync();

	/// <summary>
	/// Open a reader of the script log.
	/// </summary>
	Task<TextReader> OpenLogReaderAsync(CancellationToken cancellationToken);

	/// <summary>
	/// Open the window of script log.
	/// </summary>
	void OpenLogWindow();

	/// <summary>
	/// Number of running scripts.
	/// </summary>
	int RunningScriptCount { get; }

	/// <summary>
	/// Save script in JSON format.
	/// </summary>
	void SaveScript(IScript script, Utf8JsonWriter writer);

	/// <summary>
	/// Loading of running scripts, from 0 to 1.
	/// </summary>
	double ScriptRunningLoading { get; }

	/// <summary>
	/// Wait for completion of I/O tasks queued so far.
	/// </summary>
	Task WaitForIOTaskCompletion();
}

/// <summary>
/// Access to the script manager.
/// </summary>
public static class ScriptManager
{
	/// <summary>
	/// Default instance, the <see cref="ScriptManagerImpl"/> created last.
	/// </summary>
	public static IScriptManager Default => ScriptManagerImpl.Instance ?? throw new InvalidOperationException("No script manager has been created.");
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using CybeLor.AppSuite.Controls;
using Microsoft.Extensions.Logging;

namespace CybeLor.AppSuite.Scripting;

/// <summary>
/// Language of script.
/// </summary>
public enum ScriptLanguage
{
	/// <summary>Python 2.</summary>
	Python2,
	/// <summary>Python 3.</summary>
	Python3,
	/// <summary>Python.</summary>
	Python = Python3,
	/// <summary>Python.</summary>
	PythonScript = Python3,
	/// <summary>JavaScript.</summary>
	JavaScript,
	/// <summary>JavaScript.</summary>
	Javascript = JavaScript,
	/// <summary>TypeScript.</summary>
	Typescript,
	/// <summary>C# 10 or earlier.</summary>
	CSharp10OrEarlier,
	/// <summary>C# 11 or later.</summary>
	CSharp11OrLater,
	/// <summary>C#.</summary>
	CSharp = CSharp11OrLater,
}

/// <summary>
/// Type of compilation result.
/// </summary>
public enum CompilationResultType
{
	/// <summary>Error.</summary>
	Error,
	/// <summary>Failure.</summary>
	Failure = Error,
	/// <summary>Warning.</summary>
	Warning,
	/// <summary>Information.</summary>
	Info,
	/// <summary>Success.</summary>
	Success,
}

/// <summary>
/// Result of compilation.
/// </summary>
public interface ICompilationResult
{
	/// <summary>Column where the result ends, or -1.</summary>
	int EndColumn { get; }
	/// <summary>Line where the result ends, or -1.</summary>
	int EndLine { get; }
	/// <summary>Message.</summary>
	string Message { get; }
	/// <summary>Column where the result starts (0-based), or -1.</summary>
	int StartColumn { get; }
	/// <summary>Line where the result starts (1-based), or -1.</summary>
	int StartLine { get; }
	/// <summary>Type.</summary>
	CompilationResultType Type { get; }
}

/// <summary>
/// Implementation of <see cref="ICompilationResult"/>.
/// </summary>
public class CompilationResult(CompilationResultType type, string message, int startLine, int startColumn, int endLine, int endColumn) : ICompilationResult
{
	/// <summary>
	/// Initialize new <see cref="CompilationResult"/> at one position.
	/// </summary>
	public CompilationResult(CompilationResultType type, string message, int line, int column) : this(type, message, line, column, line, column)
	{ }

	/// <inheritdoc/>
	public int EndColumn { get; } = endColumn;
	/// <inheritdoc/>
	public int EndLine { get; } = endLine;
	/// <inheritdoc/>
	public string Message { get; } = message;
	/// <inheritdoc/>
	public int StartColumn { get; } = startColumn;
	/// <inheritdoc/>
	public int StartLine { get; } = startLine;
	/// <inheritdoc/>
	public CompilationResultType Type { get; } = type;
}

/// <summary>
/// Error occurred while running script.
/// </summary>
public class ScriptException(string message, int line, int column, Exception? innerException = null) : Exception(message, innerException)
{
	/// <summary>Column of error, or -1.</summary>
	public int Column { get; } = column;
	/// <summary>Line of error in the user's source, or -1.</summary>
	public int Line { get; } = line;
}

/// <summary>
/// Options for script running.
/// </summary>
public struct ScriptOptions
{
	/// <summary>Type of context, <see cref="IContext"/> when null.</summary>
	public Type? ContextType { get; set; }
	/// <summary>Types whose extension methods scripts can call.</summary>
	public ISet<Type>? ExtensionTypes { get; set; }
	/// <summary>Namespaces imported into scripts.</summary>
	public ISet<string>? ImportedNamespaces { get; set; }
	/// <summary>Types usable by simple name in scripts.</summary>
	public ISet<Type>? ImportedTypes { get; set; }
	/// <summary>Assemblies referenced by scripts.</summary>
	public ISet<Assembly>? ReferencedAssemblies { get; set; }
}

/// <summary>
/// Context of running script.
/// </summary>
public interface IContext
{
	/// <summary>Data shared between the script and the program.</summary>
	IDictionary<string, object?> Data { get; }
	/// <summary>Get string.</summary>
	string? GetString(string key);
	/// <summary>Get string, or the default value.</summary>
	string? GetString(string key, string? defaultValue);
	/// <summary>Logger of the script.</summary>
	ILogger Logger { get; }
	/// <summary>Prepare strings for the current culture.</summary>
	void PrepareStrings(Action<IDictionary<string, string?>> preparation);
	/// <summary>Prepare strings for the given culture.</summary>
	void PrepareStrings(string? cultureName, Action<IDictionary<string, string?>> preparation);
}

/// <summary>
/// Context of running script which can interact with the user.
/// </summary>
public interface IUserInteractiveContext : IContext
{
	/// <summary>Show a message dialog.</summary>
	MessageDialogResult ShowMessageDialog(object? message);
	/// <summary>Show a message dialog.</summary>
	MessageDialogResult ShowMessageDialog(object? message, MessageDialogIcon icon);
	/// <summary>Show a message dialog.</summary>
	MessageDialogResult ShowMessageDialog(object? message, MessageDialogIcon icon, MessageDialogButtons buttons);
	/// <summary>Show dialog for selecting multiple items.</summary>
	IList<int> ShowMultipleItemsSelectionDialog(string message, IList items);
	/// <summary>Show dialog for selecting multiple items.</summary>
	IList<int> ShowMultipleItemsSelectionDialog(string message, IList items, int defaultItemIndex);
	/// <summary>Show dialog for selecting one item.</summary>
	int ShowSingleItemSelectionDialog(string message, IList items);
	/// <summary>Show dialog for selecting one item.</summary>
	int ShowSingleItemSelectionDialog(string message, IList items, int defaultItemIndex);
	/// <summary>Show dialog for inputting text.</summary>
	string? ShowTextInputDialog(object? message);
	/// <summary>Show dialog for inputting text.</summary>
	string? ShowTextInputDialog(object? message, string? initialText);
}

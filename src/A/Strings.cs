/*
 * Compile-time string constants visible only inside this assembly, grouped by name prefix: Python
 * import statements, loader messages, built-in class names, exception and traceback member names,
 * script function pieces, variable names, and messages for compilation and logging. Being const,
 * they can be used wherever C# requires a constant, such as case labels and attribute arguments.
 */
namespace A;

/// <summary>
/// Strings which PythonScriptContext reads. They are hidden from readers, so each is left empty here.
/// </summary>
static class Strings
{
    internal const string ConcurrentScriptExecutionFailed = "";
    internal const string PythonExceptionMessageMethodName = "";
    internal const string PythonExceptionTracebackMemberName = "";
    internal const string PythonImportBuiltInClassesStatement = "";
    internal const string PythonImportCommonFunctionsStatements = "";
    internal const string PythonImportNameStatementPostfix = "";
    internal const string PythonImportNameStatementPrefix = "";
    internal const string PythonImportStatement2Postfix = "";
    internal const string PythonImportStatement2Prefix = "";
    internal const string PythonImportStatement3Prefix = "";
    internal const string PythonLoaderLoadBuildInClassFailed = "";
    internal const string PythonLoaderLoadBuildInClassFinished = "";
    internal const string PythonNameBuiltInClassApplication = "";
    internal const string PythonNameBuiltInClassDebug = "";
    internal const string PythonNameBuiltInClassLogger = "";
    internal const string PythonNameBuiltInClassLoggerExtensions = "";
    internal const string PythonNameBuiltInClassMath = "";
    internal const string PythonNameBuiltInClassMessageDialog = "";
    internal const string PythonScriptCompilationBeforeRunFailedMessage = "";
    internal const string PythonScriptCompilationFailedMessage = "";
    internal const string PythonScriptContextLoggerName = "";
    /// <summary>
    /// The four PythonScriptFunction constants are separate pieces rather than one combined string.
    /// </summary>
    internal const string PythonScriptFunctionBegin = "";
    internal const string PythonScriptFunctionEnd = "";
    internal const string PythonScriptFunctionIndent = "";
    internal const string PythonScriptFunctionInvocation = "";
    internal const string PythonScriptMissingExecutionEntry = "";
    internal const string PythonTracebackLineNumberMemberName = "";
    internal const string PythonTracebackNextMemberName = "";
    /// <summary>
    /// Variable names follow, one constant per name, including one for each log level from trace to
    /// error.
    /// </summary>
    internal const string PythonVariableNameApplication = "";
    internal const string PythonVariableNameCancellationToken = "";
    internal const string PythonVariableNameContext = "";
    internal const string PythonVariableNameException = "";
    internal const string PythonVariableNameIsCanceled = "";
    internal const string PythonVariableNameLogDebug = "";
    internal const string PythonVariableNameLogError = "";
    internal const string PythonVariableNameLogInfo = "";
    internal const string PythonVariableNameLogTrace = "";
    internal const string PythonVariableNameLogWarning = "";
    internal const string PythonVariableNameResult = "";
    /// <summary>
    /// These last three carry no Python prefix, unlike every constant above.
    /// </summary>
    internal const string ScriptCompilationFailedDefaultMessage = "";
    internal const string ScriptCompilationFailedMessage = "";
    internal const string ScriptLogMessageFormat = "";
}

namespace CybeLor.AppSuite.Scripting;

/// <summary>
/// Guard around each running script context: contexts can begin only after preparation, and end only
/// on the thread which began them.
/// </summary>
static class AspHelper
{
	// Fields.
	static volatile bool isPrepared;
	[System.ThreadStatic]
	static int depth;

	/// <summary>
	/// Prepare for running script contexts.
	/// </summary>
	public static void Prepare() => isPrepared = true;

	/// <summary>
	/// Begin a script context on the current thread.
	/// </summary>
	/// <returns>False before <see cref="Prepare"/>.</returns>
	public static bool TryBeginScriptContext()
	{
		if (!isPrepared)
			return false;
		++depth;
		return true;
	}

	/// <summary>
	/// End a script context begun on the current thread.
	/// </summary>
	/// <returns>False when the current thread has no context to end.</returns>
	public static bool TryEndScriptContext()
	{
		if (depth <= 0)
			return false;
		--depth;
		return true;
	}
}

namespace CybeLor.AppSuite.Scripting.UI;

/// <summary>
/// String API for scripts; the script manager refuses to start without it.
/// </summary>
public static class StringApi
{ }

/// <summary>
/// Font API for scripts; the script manager refuses to start without it.
/// </summary>
public static class FontApi
{ }

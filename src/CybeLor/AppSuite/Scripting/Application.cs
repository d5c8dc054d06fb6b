using System.Globalization;

namespace CybeLor.AppSuite.Scripting;

/// <summary>
/// Application as scripts see it.
/// </summary>
public class Application : IApplication
{
	// Fields.
	readonly IAppSuiteApplication app;

	/// <summary>
	/// Initialize new <see cref="Application"/> instance.
	/// </summary>
	/// <param name="app">Application to wrap.</param>
	public Application(IAppSuiteApplication app) => this.app = app;

	/// <inheritdoc/>
	public CultureInfo CultureInfo => this.app.CultureInfo;

	/// <inheritdoc/>
	public NotificationIconColor GetNotificationIcon() => this.app.GetNotificationIcon();

	/// <inheritdoc/>
	public string? GetString(string key, string? defaultValue = null) => this.app.GetString(key, defaultValue);

	/// <inheritdoc/>
	public bool IsDebugMode => this.app.IsDebugMode;
}

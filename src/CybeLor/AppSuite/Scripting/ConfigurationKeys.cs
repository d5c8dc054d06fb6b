using CybeLor.Configuration;

namespace CybeLor.AppSuite.Scripting;

/// <summary>
/// The warm-up key defaults to true, so the launch-time C# compile runs unless disabled.
/// </summary>
public abstract class ConfigurationKeys
{
	/// <summary>
	/// <see cref="bool"/> value indicating whether scripting environment will be warmed-up by compiling an empty C# script when application launching or not.
	/// </summary>
	public static readonly SettingKey<bool> WarmUpRoslynEnvWhenLaunching = new("Scripting.WarmUpRoslynEnvWhenLaunching", true);
}

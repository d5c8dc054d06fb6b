/*
 * Checks that scripts can read application state. For each language, the script writes the
 * culture, the debug flag, two logging-level checks, the notification icon name and its localized
 * string into Context.Data. OnRunScriptAsync then compares each entry with the application's own
 * values. OnSetupAsync must run first, because it creates the options that OnCreateScript uses.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using CybeLor.AppSuite.Scripting;
using CybeLor.Collections;
using NUnit.Framework;

namespace CybeLor.AppSuite.Scripting.Testing
{
	/// <summary>
	/// <see cref="IScript"/> test of accessing to <see cref="IAppSuiteApplication"/>.
	/// </summary>
	class ApplicationAccessingTest : BaseScriptTest
	{
		// Fields.
		ScriptOptions options;


		// Constructor.
		public ApplicationAccessingTest(IAppSuiteApplication app) : base(app, "ApplicationAccessing")
		{ }


		// Create script.
		protected override IScript OnCreateScript(ScriptLanguage language)
		{
			// Each language uses its own binding names, with App or Application and camelCase
			// members in JavaScript; any other language throws NotImplementedException.
			var source = language switch
			{
				ScriptLanguage.Python2 or 
				ScriptLanguage.Python3 => "Context.Data[\"CultureName\"] = Application.CultureInfo\nContext.Data[\"IsDebugMode\"] = Application.IsDebugMode\nContext.Data[\"IsTraceLoggingLevel\"] = IsLoggingLevelEnabled('VERBOSE')\nContext.Data[\"IsVerboseLoggingLevel\"] = IsLoggingLevelEnabled('TRACE')\nContext.Data[\"NotificationIcon\"] = Application.GetNotificationIcon().ToString()\nContext.Data[\"LocalizedNotificationIcon\"] = Application.GetString(Application.GetNotificationIcon().ToString())",
				ScriptLanguage.JavaScript => "Context.data[\"CultureName\"] = App.cultureInfo\nContext.data[\"IsDebugMode\"] = App.isDebugMode\nContext.data[\"IsTraceLoggingLevel\"] = IsLoggingLevelEnabled('VERBOSE')\nContext.data[\"IsVerboseLoggingLevel\"] = IsLoggingLevelEnabled('TRACE')\nContext.data[\"NotificationIcon\"] = App.getNotificationIcon().toString()\nContext.data[\"LocalizedNotificationIcon\"] = App.getString(App.getNotificationIcon().toString())",
				ScriptLanguage.CSharp => "Context.Data[\"CultureName\"] = App.CultureInfo;\nContext.Data[\"IsDebugMode\"] = App.IsDebugMode;\nContext.Data[\"IsTraceLoggingLevel\"] = IsLoggingLevelEnabled(LogLevel.Trace);\nContext.Data[\"IsVerboseLoggingLevel\"] = IsLoggingLevelEnabled(LogLevel.Debug);\nContext.Data[\"NotificationIcon\"] = App.GetNotificationIcon().ToString();\nContext.Data[\"LocalizedNotificationIcon\"] = App.GetString(App.GetNotificationIcon().ToString());",
				_ => throw new NotImplementedException($"Unsupported language: {language}.")
			};
			// Built through the shared ScriptManager.Default with options whose context type is
			// IContext.
			return ScriptManager.Default.CreateScript(language, source, this.options);
		}
		
		
		// Run script.
		protected override async Task OnRunScriptAsync(IScript script, CancellationToken cancellationToken)
		{
			// run script
			var context = new MockContext(this.Application);
			// MockContext supplies the Data dictionary the script writes into.
			await script.RunAsync(context, cancellationToken);
			
			// check result
			Assert.That(context.Data.TryGetValue<string, object, CultureInfo>("CultureName", out var cultureInfo), "Missing for CultureName.");
			// Cultures are compared by Name, not by reference.
			Assert.That(this.Application.CultureInfo.Name == cultureInfo!.Name, "Invalid CultureName");
			Assert.That(context.Data.TryGetValue<string, object, bool>("IsDebugMode", out var boolValue), "Missing for IsDebugMode");
			Assert.That(this.Application.IsDebugMode == boolValue, "Invalid IsDebugMode");
			Assert.That(context.Data.TryGetValue<string, object, bool>("IsTraceLoggingLevel", out boolValue), "Missing for IsTraceLoggingLevel");
			// The test requires this first logging check to be false and the next one to be true.
			Assert.That(!boolValue, "Invalid IsTraceLoggingLevel");
			Assert.That(context.Data.TryGetValue<string, object, bool>("IsVerboseLoggingLevel", out boolValue), "Missing for IsVerboseLoggingLevel");
			Assert.That(boolValue, "Invalid IsVerboseLoggingLevel");
			Assert.That(context.Data.TryGetValue<string, object, string>("NotificationIcon", out var notificationIcon), "Missing for NotificationIcon");
			// The icon name is expected to be exactly "White".
			Assert.That("White" == notificationIcon, "Invalid NotificationIcon");
			Assert.That(context.Data.TryGetValue<string, object, string>("LocalizedNotificationIcon", out var localizedNotificationIcon), "Missing for LocalizedNotificationIcon");
			// The localized text must equal GetString for the same key with a null default.
			Assert.That(this.Application.GetString(notificationIcon!, null) == localizedNotificationIcon, "Invalid LocalizedNotificationIcon");
		}
		
		
		// Prepare running test.
		protected override async Task OnSetupAsync()
		{
			// call base
			await base.OnSetupAsync();
			
			// prepare scripting options
			this.options = new ScriptOptions
			{
				ContextType = typeof(IContext),
			};
		}
	}
}

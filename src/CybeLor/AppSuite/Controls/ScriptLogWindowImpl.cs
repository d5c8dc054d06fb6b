/*
 * Window that streams the script log into a list. When it opens, it gets a reader from the default
 * script manager. A long-running background task reads lines until ReadLine returns null or the
 * reader is disposed, and posts each line to the UI thread. There the line is tagged with a log
 * level, added to the bound collection and scrolled into view, and each line's text colour comes
 * from that level through a converter.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Threading;
using CybeLor.AppSuite.Converters;
using CybeLor.AppSuite.Scripting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CybeLor.AppSuite.Controls;

/// <summary>
/// Window which shows the script log as it arrives.
/// </summary>
class ScriptLogWindowImpl : Window
{
	// Line of log with its level.
	record LogLine(LogLevel Level, string Text);


	// Fields.
	static readonly Regex LevelRegex = new(@"^\S+ \[(?<level>\w+)\]");
	readonly ObservableCollection<LogLine> lines = new();
	readonly ListBox listBox;
	TextReader? reader;


	/// <summary>
	/// Initialize new <see cref="ScriptLogWindowImpl"/> instance.
	/// </summary>
	public ScriptLogWindowImpl()
	{
		this.Title = "Script log";
		this.Width = 720;
		this.Height = 400;
		this.listBox = new ListBox
		{
			ItemsSource = this.lines,
			ItemTemplate = new FuncDataTemplate<LogLine>((_, _) => new TextBlock
			{
				FontFamily = "monospace",
				[!TextBlock.TextProperty] = new Binding(nameof(LogLine.Text)),
				[!TextBlock.ForegroundProperty] = new Binding(nameof(LogLine.Level)) { Converter = LogLevelBrushConverters.Foreground },
			}),
		};
		this.Content = this.listBox;
	}


	// Add a line read from the log.
	void AddLine(string text)
	{
		var match = LevelRegex.Match(text);
		// The level is the word in brackets after the first token; for example, "12:00:01
		// [Warning] text" gives LogLevel.Warning, while a line without a match or with an unknown
		// word gives LogLevel.None.
		var level = match.Success && Enum.TryParse<LogLevel>(match.Groups["level"].Value, out var parsedLevel) ? parsedLevel : LogLevel.None;
		this.lines.Add(new(level, text));
		this.listBox.ScrollIntoView(this.lines.Count - 1);
	}


	/// <inheritdoc/>
	protected override void OnClosed(EventArgs e)
	{
		// Closing the reader ends the waiting read.
		this.reader?.Close();
		this.reader = null;
		base.OnClosed(e);
	}


	/// <inheritdoc/>
	protected override async void OnOpened(EventArgs e)
	{
		base.OnOpened(e);
		var reader = await ScriptManager.Default.OpenLogReaderAsync(CancellationToken.None);
		// The task captures the local variable, so OnClosed clearing the field does not change the
		// reader the loop uses.
		this.reader = reader;
		_ = Task.Factory.StartNew(() =>
		{
			try
			{
				while (reader.ReadLine() is string line)
					Dispatcher.UIThread.Post(() => this.AddLine(line));
			}
			catch (ObjectDisposedException)
			{ }
		}, TaskCreationOptions.LongRunning);
	}
}

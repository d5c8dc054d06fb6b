using Avalonia.Controls;
using CybeLor.AppSuite.Scripting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CybeLor.AppSuite.Controls;

/// <summary>
/// Text editor of script source.
/// </summary>
public class ScriptEditor : TextBox
{
	/// <summary>
	/// Initialize new <see cref="ScriptEditor"/> instance.
	/// </summary>
	public ScriptEditor()
	{
		this.AcceptsReturn = true;
		this.AcceptsTab = true;
	}


	/// <summary>
	/// Results of compiling the script in the editor; viewers showing them follow changes of its content.
	/// </summary>
	public IList<ICompilationResult> ScriptCompilationResults { get; } = new ObservableCollection<ICompilationResult>();


	/// <summary>
	/// Select text at given position.
	/// </summary>
	/// <param name="line">Line, 1-based.</param>
	/// <param name="column">Column in the line, 0-based.</param>
	/// <param name="length">Number of characters to select.</param>
	public void SelectAtLine(int line, int column, int length)
	{
		var text = this.Text ?? "";
		var lineStart = 0;
		for (var i = 1; i < line; ++i)
		{
			var next = text.IndexOf('\n', lineStart);
			if (next < 0)
				break;
			lineStart = next + 1;
		}
		var lineEnd = text.IndexOf('\n', lineStart);
		if (lineEnd < 0)
			lineEnd = text.Length;
		var start = Math.Min(lineStart + Math.Max(0, column), lineEnd);
		var end = Math.Min(start + Math.Max(0, length), text.Length);
		// Moving the caret clears the selection, so it goes first.
		this.CaretIndex = end;
		this.SelectionStart = start;
		this.SelectionEnd = end;
	}


	/// <inheritdoc/>
	protected override Type StyleKeyOverride => typeof(TextBox);
}

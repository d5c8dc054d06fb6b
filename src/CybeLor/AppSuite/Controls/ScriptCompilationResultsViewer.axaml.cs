/*
 * Shows a list of compilation results and lets the user jump to each one in a related script
 * editor. The list shown is the effective results: an explicitly set list if there is one,
 * otherwise the editor's own results, otherwise an empty array. Clicking an item, or selecting it
 * without a mouse button held, posts a focus-and-select call to the editor and then clears the
 * list selection. A context menu can copy the selected item's formatted text. When application
 * strings change, the list is rebound so every item is formatted again.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using CybeLor.AppSuite.Controls;
using CybeLor.AppSuite.Scripting;
using CybeLor.Collections;
using CybeLor.Threading;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;

namespace CybeLor.AppSuite.Controls
{
	/// <summary>
	/// Viewer to show list of <see cref="ICompilationResult"/>.
	/// </summary>
	public class ScriptCompilationResultsViewer : CybeLor.Controls.UserControl<IAppSuiteApplication>
	{
		/// <summary>
		/// Converter to convert <see cref="ICompilationResult"/> to text message.
		/// </summary>
		public static readonly IValueConverter ResultTextConverter = new FuncValueConverter<ICompilationResult?, string?>(result =>
		{
			// Without a running application or a result, the raw message is returned, which is
			// null when the result itself is null.
			if (IAppSuiteApplication.CurrentOrNull is not IAppSuiteApplication app || result == null)
				return result?.Message;
			if (result.StartLine <= 0)
				return app.GetFormattedString("ScriptCompilationResult.NoPosition", result.Message);
			if (result.StartColumn < 0)
				return app.GetFormattedString("ScriptCompilationResult.PositionLine", result.Message, result.StartLine);
			return app.GetFormattedString("ScriptCompilationResult.PositionLineColumn", result.Message, result.StartLine, result.StartColumn);
		});


		// Fields.
		private readonly ListBox compilationResultListBox;
		/// <summary>
		/// Never null: it starts empty and is only reassigned from the two property setters below,
		/// which pick one of three sources.
		/// </summary>
		private IList<ICompilationResult> effectiveCompilationResults = Array.Empty<ICompilationResult>();
		private IList<ICompilationResult>? scriptCompilationResults;
		private ScriptEditor? scriptEditor;


		/// <summary>
		/// Initialize new <see cref="ScriptCompilationResultsViewer"/> instance.
		/// </summary>
		public ScriptCompilationResultsViewer()
		{
			AvaloniaXamlLoader.Load(this);
			// The button flags are shared by the pointer handlers, the selection observer and the
			// context-menu close handler. They tell a mouse-driven selection apart from a keyboard
			// one.
			this.compilationResultListBox = this.Get<ListBox>(nameof(compilationResultListBox)).Also(it =>
			{
				// prepare
				var isLeftButtonPressed = false;
				var isRightButtonPressed = false;

				// Tunnel routing runs this before the context menu opens, so the item under the
				// pointer becomes selected and the copy command acts on it.
				it.AddHandler(ContextRequestedEvent, (_, e) =>
				{
					if (e.Source is Visual source && source.FindAncestorOfType<ListBoxItem>(true) is ListBoxItem item)
					{
						// This keeps only items that belong to this list box, not to some nested
						// items control.
						if (ItemsControl.ItemsControlFromItemContainer(item) == it
							&& item.DataContext is ICompilationResult compilationResult)
						{
							it.SelectedItem = compilationResult;
						}
					}
				}, RoutingStrategies.Tunnel);
				// The flags are recorded at press time, so the selection change caused by the
				// press does not trigger the editor jump in the selection observer.
				it.AddHandler(PointerPressedEvent, (_, e) =>
				{
					var properties = e.Properties;
					isLeftButtonPressed = properties.IsLeftButtonPressed;
					isRightButtonPressed = properties.IsRightButtonPressed;
				}, RoutingStrategies.Tunnel);
				// Reading the properties again on release clears the flag of the released button.
				it.AddHandler(PointerReleasedEvent, (_, e) =>
				{
					// restore event handling states
					var properties = e.Properties;
					isLeftButtonPressed = properties.IsLeftButtonPressed;
					isRightButtonPressed = properties.IsRightButtonPressed;

					// focus
					if (properties.PointerUpdateKind == PointerUpdateKind.LeftButtonReleased
						&& it.SelectedItem is ICompilationResult compilationResult)
					{
						// While the menu is open, the selection is kept for the copy command.
						// Otherwise it is cleared after the jump, so clicking the same item again
						// still changes selection.
						if (it.ContextMenu?.IsOpen != true)
						{
							this.FocusOnScriptEditor(compilationResult);
							it.SelectedItem = null;
						}
					}
				}, RoutingStrategies.Tunnel);

				// monitor selection
				it.GetObservable(ListBox.SelectedItemProperty).Subscribe(item =>
				{
					// This path handles selection made with no buttons down, such as from the
					// keyboard. It is skipped during clicks, which the release handler covers.
					if (item is ICompilationResult compilationResult 
						&& !isLeftButtonPressed 
						&& !isRightButtonPressed 
						&& it.ContextMenu?.IsOpen != true)
					{
						this.FocusOnScriptEditor(compilationResult);
						it.SelectedItem = null;
					}
				}, true);

				// monitor context menu
				it.ContextMenu?.Let(contextMenu =>
				{
					// The menu's commands are members of this viewer.
					contextMenu.DataContext = this;
					// When the menu closes without a pointer press in progress, the item that
					// right-click selected is released.
					contextMenu.Closed += (_, _) =>
					{
						if (!isLeftButtonPressed 
							&& !isRightButtonPressed)
						{
							it.SelectedItem = null;
						}
					};
				});
			});
		}


		/// <summary>
		/// Command to copy text of the selected result to the clipboard.
		/// </summary>
		public ICommand CopyCompilationResultCommand => field ??= new CopyCommand(this);


		// Command which copies text of the selected result.
		sealed class CopyCommand(ScriptCompilationResultsViewer viewer) : ICommand
		{
			/// <summary>
			/// The command can always run, so change notifications are never raised.
			/// </summary>
			public event EventHandler? CanExecuteChanged { add { } remove { } }
			public bool CanExecute(object? parameter) => true;
			public void Execute(object? parameter)
			{
				// The copied text is the same formatted string the converter produces for display.
				if (viewer.compilationResultListBox.SelectedItem is ICompilationResult result
					&& ResultTextConverter.Convert(result, typeof(string), null, CultureInfo.CurrentCulture) is string text)
				{
					// Without a top level or clipboard, for example when the viewer is detached,
					// nothing is copied.
					TopLevel.GetTopLevel(viewer)?.Clipboard?.SetTextAsync(text);
				}
			}
		}


		// Focus on given result and script editor.
		void FocusOnScriptEditor(ICompilationResult result)
		{
			// The editor is read inside the posted callback, after the current event handling
			// returns. If it has been cleared by then, nothing happens.
			this.SynchronizationContext.Post(() =>
			{
				// check state
				if (this.scriptEditor is not ScriptEditor scriptEditor)
					return;

				// focus on editor
				scriptEditor.Focus();
				scriptEditor.BringIntoView();

				// select related text
				if (result.StartLine >= 1)
				{
					if (result.StartColumn < 0)
						scriptEditor.SelectAtLine(result.StartLine, 0, 0);
					else if (result.EndLine == result.StartLine && result.EndColumn >= result.StartColumn)
						scriptEditor.SelectAtLine(result.StartLine, result.StartColumn, result.EndColumn - result.StartColumn);
					else
						scriptEditor.SelectAtLine(result.StartLine, result.StartColumn, 0);
				}
			});
		}


		// Called when application strings updated.
		void OnAppStringsUpdated(object? sender, EventArgs e)
		{
			// Clearing the items source and restoring it in a posted callback rebuilds the item
			// containers, so the converter runs again with the updated strings.
			if (this.compilationResultListBox.ItemsSource is IEnumerable itemsSource)
			{
				this.compilationResultListBox.ItemsSource = null;
				this.SynchronizationContext.Post(() =>
				{
					this.compilationResultListBox.ItemsSource = itemsSource;
				});
			}
		}


		/// <inheritdoc/>
		protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e)
		{
			base.OnAttachedToLogicalTree(e);
			// This subscription is paired with the unsubscription on detach, so a detached viewer
			// does not keep receiving string updates.
			if (IAppSuiteApplication.CurrentOrNull is IAppSuiteApplication app)
				app.StringsUpdated += this.OnAppStringsUpdated;
		}


		/// <inheritdoc/>
		protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e)
		{
			if (IAppSuiteApplication.CurrentOrNull is IAppSuiteApplication app)
				app.StringsUpdated -= this.OnAppStringsUpdated;
			base.OnDetachedFromLogicalTree(e);
		}


		/// <summary>
		/// Compilation errors to show.
		/// </summary>
		public IList<ICompilationResult>? ScriptCompilationResults
		{
			// Write-only here; reads go through the registered property getter. A non-null value
			// takes priority. Null falls back to the editor's results, then to an empty array. The
			// effective list is raised before this property.
			set
			{
				this.VerifyAccess();
				if (this.scriptCompilationResults == value)
					return;
				if (value != null)
					this.SetAndRaise(EffectiveCompilationResultsProperty, ref this.effectiveCompilationResults, value);
				else if (this.scriptEditor != null)
					this.SetAndRaise(EffectiveCompilationResultsProperty, ref this.effectiveCompilationResults, this.scriptEditor.ScriptCompilationResults);
				else
					this.SetAndRaise(EffectiveCompilationResultsProperty, ref this.effectiveCompilationResults, Array.Empty<ICompilationResult>());
				this.SetAndRaise(ScriptCompilationResultsProperty, ref this.scriptCompilationResults, value);
			}
		}
		/// <summary>
		/// Property of <see cref="ScriptCompilationResults"/>.
		/// </summary>
		public static readonly DirectProperty<ScriptCompilationResultsViewer, IList<ICompilationResult>?> ScriptCompilationResultsProperty = AvaloniaProperty.RegisterDirect<ScriptCompilationResultsViewer, IList<ICompilationResult>?>(
			nameof(ScriptCompilationResults), 
			v => v.scriptCompilationResults,
			(v, r) => v.ScriptCompilationResults = r);


		/// <summary>
		/// Script editor related to this control.
		/// </summary>
		public ScriptEditor? ScriptEditor
		{
			get => this.scriptEditor;
			set
			{
				this.VerifyAccess();
				if (this.scriptEditor == value)
					return;
				// The editor's results are used only while no explicit list is set. An explicit
				// list is left in place when the editor changes.
				if (this.scriptCompilationResults == null)
				{
					if (value != null)
						this.SetAndRaise(EffectiveCompilationResultsProperty, ref this.effectiveCompilationResults, value.ScriptCompilationResults);
					else
						this.SetAndRaise(EffectiveCompilationResultsProperty, ref this.effectiveCompilationResults, Array.Empty<ICompilationResult>());
				}
				// The editor is stored after the effective list is updated. A later posted focus
				// call sees whichever editor is current when it runs.
				this.SetAndRaise(ScriptEditorProperty, ref this.scriptEditor, value);
			}
		}
		/// <summary>
		/// Property of <see cref="ScriptEditor"/>.
		/// </summary>
		public static readonly DirectProperty<ScriptCompilationResultsViewer, ScriptEditor?> ScriptEditorProperty = AvaloniaProperty.RegisterDirect<ScriptCompilationResultsViewer, ScriptEditor?>(
			nameof(ScriptEditor), 
			v => v.scriptEditor,
			(v, e) => v.ScriptEditor = e);


		/// <summary>
		/// Property of effective compilation results.
		/// </summary>
		static readonly DirectProperty<ScriptCompilationResultsViewer, IList<ICompilationResult>> EffectiveCompilationResultsProperty = AvaloniaProperty.RegisterDirect<ScriptCompilationResultsViewer, IList<ICompilationResult>>(
			"EffectiveCompilationResults", 
			v => v.effectiveCompilationResults);
	}
}

/*
 * Supplies test doubles for script contexts. MockContext records whether the logger or string
 * preparation was used. MockUserInteractiveContext adds dialog methods that set a flag and return
 * a preset result without showing any UI. Tests pass an instance to a script run and then inspect
 * Data and the public flags.
 */
using CybeLor.AppSuite;
using CybeLor.AppSuite.Controls;
using CybeLor.AppSuite.Scripting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CybeLor.AppSuite.Scripting.Testing;

/// <summary>
/// Data is a ConcurrentDictionary, so scripts that write from several threads do not corrupt it.
/// </summary>
class MockContext : IContext
{
    // Fields.
    public bool IsLoggerAccessed;
    /// <summary>
    /// Either PrepareStrings overload sets this flag. The preparation callback is never invoked.
    /// </summary>
    public bool IsPrepareStringsCalled;
    /// <summary>
    /// Each instance creates its own logger through the script manager, named after this class.
    /// </summary>
    readonly ILogger logger = ScriptManager.Default.CreateScriptLogger(nameof(MockContext));
    
    // Constructor.
    public MockContext(IApplication app)
    { }
    
    // Data.
    public IDictionary<string, object?> Data { get; } = new ConcurrentDictionary<string, object?>();

    // Get strings.
    public string? GetString(string key) => this.GetString(key, null);
    /// <summary>
    /// Returns defaultValue for every key, so the single-argument overload always yields null.
    /// </summary>
    public string? GetString(string key, string? defaultValue)
    {
        return defaultValue;
    }

    // Logger.
    public ILogger Logger
    {
        get
        {
            // The flag is set on every read, before the logger is returned, so tests can tell
            // whether a script touched the logger at all.
            this.IsLoggerAccessed = true;
            return this.logger;
        }
    }

    // Prepare strings.
    public void PrepareStrings(Action<IDictionary<string, string?>> preparation) =>
        this.PrepareStrings(null, preparation);
    public void PrepareStrings(string? cultureName, Action<IDictionary<string, string?>> preparation) =>
        this.IsPrepareStringsCalled = true;
}

/// <summary>
/// No dialog method shows UI. Each one sets its own flag and returns a fixed value or a public
/// result field, so a test can steer script branches by setting those fields before the run.
/// </summary>
class MockUserInteractiveContext : MockContext, IUserInteractiveContext
{
    // Fields.
    public bool IsShowMessageDialogCalled;
    public bool IsShowMultipleItemsSelectionDialogCalled;
    public bool IsShowSingleItemSelectionDialogCalled;
    public bool IsShowTextInputDialogCalled;
    /// <summary>
    /// Holds default(MessageDialogResult) until a test assigns a value.
    /// </summary>
    public MessageDialogResult ShowMessageDialogResult;
    /// <summary>
    /// The non-null default means text input returns this string unless a test sets the field to
    /// null.
    /// </summary>
    public string? ShowTextInputDialogResult = "Test Input";
    
    // Constructor.
    public MockUserInteractiveContext(IApplication app) : base(app)
    { }
    
    // Show a message dialog.
    public MessageDialogResult ShowMessageDialog(object? message) => this.ShowMessageDialog(message, MessageDialogIcon.None, MessageDialogButtons.OK);
    public MessageDialogResult ShowMessageDialog(object? message, MessageDialogIcon icon) => this.ShowMessageDialog(message, MessageDialogIcon.None, MessageDialogButtons.OK);
    /// <summary>
    /// The other message overloads end here. Icon and buttons are not used.
    /// </summary>
    public MessageDialogResult ShowMessageDialog(object? message, MessageDialogIcon icon, MessageDialogButtons buttons)
    {
        this.IsShowMessageDialogCalled = true;
        return this.ShowMessageDialogResult;
    }

    // Show dialog for selecting multiple items.
    public IList<int> ShowMultipleItemsSelectionDialog(string message, IList items) =>
        this.ShowMultipleItemsSelectionDialog(message, items, -1);
    public IList<int> ShowMultipleItemsSelectionDialog(string message, IList items, int defaultItemIndex)
    {
        this.IsShowMultipleItemsSelectionDialogCalled = true;
        // Returns a one-element list holding -1, not an empty list, for any input.
        return [ -1 ];
    }

    // Show dialog for selecting one item.
    public int ShowSingleItemSelectionDialog(string message, IList items) =>
        this.ShowSingleItemSelectionDialog(message, items, -1);
    public int ShowSingleItemSelectionDialog(string message, IList items, int defaultItemIndex)
    {
        this.IsShowSingleItemSelectionDialogCalled = true;
        // Returns -1 whatever the items and defaultItemIndex are.
        return -1;
    }

    // Show dialog for inputting text.
    public string? ShowTextInputDialog(object? message) => this.ShowTextInputDialog(message, null);
    public string? ShowTextInputDialog(object? message, string? initialText)
    {
        this.IsShowTextInputDialogCalled = true;
        // Returns the configured field. initialText is not used.
        return this.ShowTextInputDialogResult;
    }
}

// Stands in for the app framework: base controls, dialog enums, dialog element properties and string resources in XAML.
using System;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Threading;

namespace CybeLor.Controls
{
    /// <summary>
    /// <see cref="Avalonia.Controls.UserControl"/> which belongs to an application.
    /// </summary>
    public class UserControl<TApp> : Avalonia.Controls.UserControl where TApp : class, IApplication
    {
        /// <summary>
        /// Synchronization context of the UI thread.
        /// </summary>
        protected SynchronizationContext SynchronizationContext { get; } = new AvaloniaSynchronizationContext();

        /// <inheritdoc/>
        protected override Type StyleKeyOverride => typeof(Avalonia.Controls.UserControl);
    }

    /// <summary>
    /// Text block of the framework.
    /// </summary>
    public class TextBlock : Avalonia.Controls.TextBlock
    {
        /// <inheritdoc/>
        protected override Type StyleKeyOverride => typeof(Avalonia.Controls.TextBlock);
    }
}

namespace CybeLor.AppSuite.Controls
{
    /// <summary>Buttons of a message dialog.</summary>
    public enum MessageDialogButtons
    {
        /// <summary>OK.</summary>
        OK,
        /// <summary>OK and Cancel.</summary>
        OKCancel,
        /// <summary>Yes and No.</summary>
        YesNo,
        /// <summary>Yes, No and Cancel.</summary>
        YesNoCancel,
    }

    /// <summary>Icon of a message dialog.</summary>
    public enum MessageDialogIcon
    {
        /// <summary>No icon.</summary>
        None,
        /// <summary>Information.</summary>
        Information,
        /// <summary>Question.</summary>
        Question,
        /// <summary>Warning.</summary>
        Warning,
        /// <summary>Error.</summary>
        Error,
    }

    /// <summary>Result of a message dialog.</summary>
    public enum MessageDialogResult
    {
        /// <summary>OK.</summary>
        OK,
        /// <summary>Cancel.</summary>
        Cancel,
        /// <summary>Yes.</summary>
        Yes,
        /// <summary>No.</summary>
        No,
    }

    /// <summary>
    /// Roles of elements in dialogs.
    /// </summary>
    public class DialogElement : AvaloniaObject
    {
        /// <summary>Type of icon; "ListItem" gives a list item's icon size.</summary>
        public static readonly AttachedProperty<string?> IconTypeProperty = AvaloniaProperty.RegisterAttached<DialogElement, Control, string?>("IconType");

        /// <summary>Role of text.</summary>
        public static readonly AttachedProperty<string?> TextRoleProperty = AvaloniaProperty.RegisterAttached<DialogElement, Control, string?>("TextRole");

        static DialogElement()
        {
            IconTypeProperty.Changed.AddClassHandler<Control>((control, e) =>
            {
                if (e.NewValue as string == "ListItem")
                {
                    control.Width = 16;
                    control.Height = 16;
                    control.Margin = new Thickness(0, 0, 6, 0);
                }
            });
        }

        /// <summary>Get icon type.</summary>
        public static string? GetIconType(Control control) => control.GetValue(IconTypeProperty);

        /// <summary>Set icon type.</summary>
        public static void SetIconType(Control control, string? value) => control.SetValue(IconTypeProperty, value);

        /// <summary>Get text role.</summary>
        public static string? GetTextRole(Control control) => control.GetValue(TextRoleProperty);

        /// <summary>Set text role.</summary>
        public static void SetTextRole(Control control, string? value) => control.SetValue(TextRoleProperty, value);
    }
}

namespace CybeLor.AppSuite.Xaml
{
    /// <summary>
    /// Markup extension giving a string resource of the application, following its changes.
    /// </summary>
    public class StringResource(string key) : MarkupExtension
    {
        /// <summary>Key of the string.</summary>
        public string Key { get; } = key;

        /// <inheritdoc/>
        public override object ProvideValue(IServiceProvider serviceProvider) =>
            new DynamicResourceExtension(this.Key).ProvideValue(serviceProvider);
    }
}

/*
 * Dialog content that closes its host window with a true result once its settings editor view
 * model reports a save. Before a commit, it pushes the pending edit from the focused field.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace App.Views
{
    public sealed partial class
    ItemDialog : System.Windows.Controls.UserControl
    {
        public
        ItemDialog()
        {
            this.InitializeComponent();

            this.DataContextChanged += this.OnDataContextChanged;
        }

        void
        OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler is removed and then added on the same current view model, so the
            // subscription follows whatever model is now the data context.
            if (this.DataContext as SettingsEditorViewModel != null)
                (this.DataContext as SettingsEditorViewModel).RemoveSavedHandler(this.OnSaved);

            if (this.DataContext as SettingsEditorViewModel != null)
                (this.DataContext as SettingsEditorViewModel).AddSavedHandler(this.OnSaved);
        }

        void
        OnSaved(Object sender, EventArgs e)
        {
            // Saves raised by any object other than the current data context are ignored, so an
            // earlier view model cannot close this dialog.
            if (sender != this.DataContext)
                return;

            var window = Window.GetWindow(this);
            // GetWindow returns null when the control is not hosted in a window; in that case
            // nothing closes.
            if (window != null)
            {
                window.DialogResult = true;
                window.Close();
            }
        }

        void
        OnCommitClick(Object sender, RoutedEventArgs e)
        {
            var focused = FocusManager.GetFocusedElement(this) as IInputElement;
            // Moving focus away makes the focused editor lose focus, which is when lost-focus
            // bindings write to their source. Focus is then restored to that editor.
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            if (focused != null)
                focused.Focus();
        }
    }
}

/*
 * A small about box that dismisses itself. It closes when it loses activation, or when Escape
 * reaches it unhandled. Hyperlinks in its content open their target through Process.Start.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace App.Views
{
    [TypeReference(typeof(ProductInfo))]
    internal sealed partial class
    AboutWindow : Window
    {
        public 
        AboutWindow()
        {
            this.InitializeComponent();
        }

        protected override void
        OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            // Close is queued on the dispatcher rather than run inside the deactivation callback.
            // The IsVisible check skips a window that is already hidden.
            if (this.IsVisible)
                this.Dispatcher.BeginInvoke(new Action(this.Close));
        }

        protected override void 
        OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Handled)
                return;

            if (e.Key == Key.Escape)
            {
                this.Close();
                e.Handled = true;
            }
        }

        void
        OnRequestNavigate(Object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }
    }
}

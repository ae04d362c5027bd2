/*
 * A modal record search window. It focuses the search box on load and follows the view model's
 * loaded event across data context changes, closing with a true result once a record loads. The
 * window refuses to close while the view model declines to cancel its download.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Views
{
    [TypeReference(typeof(ScanRecordBrowserViewModel))]
    internal sealed partial class
    SearchWindow : Window
    {
        public
        SearchWindow()
        {
            this.InitializeComponent();

            this.DataContextChanged += this.OnDataContextChanged;
            this.Loaded += this.OnWindowLoaded;
        }

        void
        OnWindowLoaded(Object sender, RoutedEventArgs e)
        {
            this.searchBox.Focus();
        }

        ScanRecordBrowserViewModel
        GetViewModel()
        {
            return (ScanRecordBrowserViewModel)this.DataContext;
        }

        void
        OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the old model before subscribing to the new one keeps a replaced
            // view model from closing this window.
            if ((ScanRecordBrowserViewModel)e.OldValue != null)
                ((ScanRecordBrowserViewModel)e.OldValue).RemoveLoadedHandler(this.OnRecordLoaded);

            if ((ScanRecordBrowserViewModel)e.NewValue != null)
                ((ScanRecordBrowserViewModel)e.NewValue).AddLoadedHandler(this.OnRecordLoaded);
        }

        protected override void
        OnClosing(CancelEventArgs e)
        {
            if (this.GetViewModel() != null)
                e.Cancel = !this.GetViewModel().CancelDownload();

            base.OnClosing(e);
        }

        void
        OnRecordLoaded(Object sender, EventArgs e)
        {
            // DialogResult stays null until it is set, so only the first loaded event sets it and
            // closes the window; later events do nothing.
            if (!this.DialogResult.HasValue)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        void
        OnItemDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)sender;

            // Only a double-click on the item that is already selected starts acceptance, and not
            // while a download runs. The returned task is not awaited.
            if (this.GetViewModel() != null && this.GetViewModel().SelectedRecord == item.DataContext && !this.GetViewModel().IsDownloading)
                this.GetViewModel().AcceptSelectedAsync();
        }
    }
}

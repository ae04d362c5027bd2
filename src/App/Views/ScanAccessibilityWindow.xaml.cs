/*
 * A modal window that initializes its view model when it loads and closes with a false result if
 * that fails. It closes with a true result when the confirm action succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    [TypeReference(typeof(DeleteScanDialog))]
    internal sealed partial class
    ScanAccessibilityWindow : Window
    {
        public
        ScanAccessibilityWindow()
        {
            this.InitializeComponent();

            this.Loaded += OnWindowLoaded;
        }

        ScanAccessibilityViewModel
        GetViewModel()
        {
            // The DataContext must be a ScanAccessibilityViewModel; any other type makes this cast
            // throw.
            return (ScanAccessibilityViewModel)this.DataContext;
        }

        async void
        OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (!await GetViewModel().InitializeAsync())
            {
                // Setting DialogResult requires that the window was opened with ShowDialog.
                this.DialogResult = false;
                this.Close();
            }
        }

        void
        OnConfirmClick(Object sender, RoutedEventArgs e)
        {
            if (this.GetViewModel().RunLongActionSafely())
            {
                this.DialogResult = true;
                this.Close();
            }
        }
    }
}

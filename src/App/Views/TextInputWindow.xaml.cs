using System;
using System.Windows;

namespace App.Views
{
    [TypeReference(typeof(EmailReportViewModel))]
    sealed partial class TextInputWindow : Window
    {
        public TextInputWindow()
        {
            InitializeComponent();
            DataContextChanged += Grid_DataContextChanged;
            Loaded += Grid_Loaded;
        }

        void Grid_Loaded(object _, RoutedEventArgs __)
        {
            // Selecting all lets the first keystroke replace any existing text.
            OtsaTeksti.Focus();
            OtsaTeksti.SelectAll();
        }

        void Grid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs _)
        {
            // Any non-null DataContext of another type throws here. A null one is skipped.
            var viewModel = (EmailReportViewModel)DataContext;
            viewModel?.AddCloseRequestedHandler(new EventHandler(OnCloseRequested));
        }

        void OnCloseRequested(object sender, EventArgs e) { Close(); }
    }
}

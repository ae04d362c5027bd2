/*
 * Drives the previous and next buttons of a paged feedback view from a PageNavigator held in
 * DataContext. When the DataContext changes, the old navigator is unsubscribed and disposed, while
 * a new one gets its labels applied, focus scheduled and its PropertyChanged watched. Unloading
 * clears the DataContext so the same cleanup runs.
 */
namespace App.Views
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    
    
    public sealed partial class FeedbackControl : UserControl {
        
        private readonly object fallbackLabel;
        
        public FeedbackControl() {
            InitializeComponent();
            // The resource is looked up by this key object once, at construction; FeedbackControl.xaml
            // registers it under this key.
            this.fallbackLabel = this.FindResource(FallbackLabelKey);
            UpdateLabels();
            this.DataContextChanged += OnDataContextChanged;
        }

        public static readonly object FallbackLabelKey = new object();

        private PageNavigator PageData => (PageNavigator) DataContext;
        
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Setting the same navigator again must not dispose the navigator that is still in
            // use.
            if (e.OldValue == e.NewValue) {
                return;
            }
            PageNavigator oldPage = e.OldValue as PageNavigator;
            if (oldPage != null) {
                oldPage.PropertyChanged -= OnPropertyChanged;
                // The control owns the navigator it was given, so replacing or clearing it
                // disposes it.
                oldPage.Dispose();
            }
            if (PageData != null) {
                RefreshAndFocus();
                PageData.PropertyChanged += OnPropertyChanged;
            }
        }
        
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            string propertyName = e.PropertyName;
            if (propertyName != null) {
                // Only IsLastPage can change which button should get focus, so only it re-runs the
                // focus step; the label properties just refresh the button text.
                if (!(propertyName == "IsLastPage")) {
                    if (!(propertyName == "NextButtonLabel") && !(propertyName == "NextButtonLabelOnLastPage")) 
                        return;
                } else {
                    RefreshAndFocus();
                    return;
                }
                UpdateLabels();
            }
        }

        private void RefreshAndFocus() {
            UpdateLabels();
            // ApplicationIdle runs the focus after pending binding and layout work, when the
            // buttons' IsEnabled reflects the new page.
            this.Dispatcher.BeginInvoke(new Action(FocusDefaultButton), DispatcherPriority.ApplicationIdle);
        }

        private void UpdateLabels() {
            string label;
            // For example, a last page whose NextButtonLabelOnLastPage is empty still shows the
            // NextButton resource.
            if (PageData != null && PageData.IsLastPage && !string.IsNullOrEmpty(PageData.NextButtonLabelOnLastPage)) {
                label = PageData.NextButtonLabelOnLastPage;
            }
            else {
                label = Gallabex.Feedback.Properties.Resources.NextButton;
            }
            nextButton.Content = label;
            previousButton.Content = PageData != null && PageData.IsFirstPage && !string.IsNullOrEmpty(PageData.PreviousButtonLabelOnFirstPage) ? PageData.PreviousButtonLabelOnFirstPage : fallbackLabel;
        }
        
        private void FocusDefaultButton() {
            if (nextButton.IsEnabled) {
                nextButton.Focus();
            }
            else {
                previousButton.Focus();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e) {
            // Clearing DataContext raises OnDataContextChanged, which unsubscribes and disposes
            // the current navigator.
            DataContext = null;
        }
    }
}

namespace App.Views
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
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
            // Buttons get default labels before any DataContext is assigned.
            UpdateLabels();
            this.DataContextChanged += OnDataContextChanged;
        }

        public static readonly object FallbackLabelKey = new object();

        /// <summary>
        /// The cast throws if DataContext holds anything other than a PageNavigator or null.
        /// </summary>
        private PageNavigator PageData => (PageNavigator) DataContext;
        
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (e.OldValue == e.NewValue) {
                return;
            }
            // The control owns its navigator. A replaced navigator is unsubscribed and then
            // disposed.
            PageNavigator oldPage = e.OldValue as PageNavigator;
            if (oldPage != null) {
                oldPage.PropertyChanged -= OnPropertyChanged;
                oldPage.Dispose();
            }
            if (PageData != null) {
                // Labels and focus are refreshed before subscribing, so the new page shows correct
                // text at once.
                RefreshAndFocus();
                PageData.PropertyChanged += OnPropertyChanged;
            }
        }
        
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            string propertyName = e.PropertyName;
            if (propertyName != null) {
                // A change to IsLastPage also moves focus. Label changes only rewrite button text.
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
            // Focus moves only once the dispatcher is idle, so pending binding and layout work has
            // run before IsEnabled is read.
            this.Dispatcher.BeginInvoke(new Action(FocusDefaultButton), DispatcherPriority.ApplicationIdle);
        }

        private void UpdateLabels() {
            string label;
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
            // Focus goes to Next when it is enabled and falls back to Previous otherwise.
            if (nextButton.IsEnabled) {
                nextButton.Focus();
            }
            else {
                previousButton.Focus();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e) {
            // Clearing DataContext runs OnDataContextChanged, which unsubscribes from and disposes
            // the navigator when the control leaves the tree.
            DataContext = null;
        }
    }
    
    internal sealed partial class ShellWindow : System.Windows.Window {
        
        private SceneInputState viewModel;

        private System.Windows.GridLength savedPaneWidth = System.Windows.GridLength.Auto;

        public ShellWindow() {
            InitializeComponent();
            SetViewModel(PipelineExtensions.ApplyDefaults(PipelineExtensions.BuildPipeline(sceneView, true)));
        }
        
        public SceneInputState GetViewModel() {
            return viewModel;
        }
        
        private void SetViewModel(SceneInputState value) {
            viewModel = value;
        }
        
        private AppServices GetAppServices() {
            return DataContext as AppServices;
        }
        
        private void OnLoaded(object sender, RoutedEventArgs e) {
            StartSession();
        }
        
        private async void StartSession() {
            // Yielding lets the Loaded handler return before initialization runs, so the window
            // can render first.
            await Task.Yield();
            // A false result means the session could not start, and the window closes.
            if (!await GetAppServices().InitializeAsync()) {
                Close();
            }
        }

        protected override void OnClosing(CancelEventArgs e) {
            // Services are told about the close before base.OnClosing raises the Closing event.
            GetAppServices().CloseRequested();
            base.OnClosing(e);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            var oldServices = e.OldValue as AppServices;
            var newServices = e.NewValue as AppServices;
            // When the same instance is set again, nothing is rewired, which avoids subscribing
            // the handler twice.
            if ((object)oldServices == newServices)
                return;
            if (oldServices != null) {
                oldServices.ShowLogRequested -= new EventHandler(OnShowLogRequested);
            }
            if (newServices != null) {
                newServices.ShowLogRequested += new EventHandler(OnShowLogRequested);
            }
        }

        private void OnShowLogRequested(object sender, EventArgs e) {
            LogWindow.ShowLogWindow(this);
        }
        
        private void OnPaneShown(object sender, EventArgs e) {
            sidePaneColumn.Width = savedPaneWidth;
            ShowSplitPane(sidePaneColumn, Visibility.Visible);
        }
        
        private void OnPaneHidden(object sender, EventArgs e) {
            // The width is remembered on hide and restored on show. It starts as Auto.
            savedPaneWidth = sidePaneColumn.Width;
            // Auto lets the column shrink to zero once its children are collapsed.
            sidePaneColumn.Width = GridLength.Auto;
            ShowSplitPane(sidePaneColumn, Visibility.Collapsed);
        }

        private static void ShowSplitPane(ColumnDefinition column, Visibility visibility) {
            Grid parent = (Grid)column.Parent;
            // Every child placed in the pane's column has its visibility toggled, not only a
            // single element.
            int _splitterColumn = parent.ColumnDefinitions.IndexOf(column);
            foreach (UIElement e in parent.Children.OfType<UIElement>().Where(c => Grid.GetColumn(c) == _splitterColumn)) {
                e.Visibility = visibility;
            }
        }
    }
}

namespace App.Views
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    
    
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

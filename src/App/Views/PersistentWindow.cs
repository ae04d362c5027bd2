/*
 * Window that restores and saves its position and size through a TabbedWindow view model, and
 * closes itself when that model reports IsClosed. It listens to PropertyChanged on whatever object
 * is its DataContext and unhooks from the previous one. On close it tells the model to close and
 * reactivates the owner window.
 */
namespace App.Views
{
	using System;
	using System.ComponentModel;
	using System.Windows;

	/// <summary>
	/// Interaction logic for ServiceReportWorkspaceToolContent.xaml
	/// </summary>
	[TypeReference(typeof(TabbedWindow))]
	public sealed partial class PersistentWindow : Window
	{
		public PersistentWindow()
		{
			this.InitializeComponent();
		}

		void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue is INotifyPropertyChanged oldViewModel)
				oldViewModel.PropertyChanged -= OnProperyChanged;

			if (e.NewValue is INotifyPropertyChanged newViewModel)
				newViewModel.PropertyChanged += OnProperyChanged;
		}

		void OnProperyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(TabbedWindow.IsClosed) &&
				DataContext is TabbedWindow viewModel && viewModel.IsClosed && IsVisible)
			{
				// Clearing the DataContext first makes OnClosing and OnClosed skip their
				// view-model branches, so the closed model gets neither its bounds saved nor a
				// second Close call.
				DataContext = null;
				this.Close();
			}
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (DataContext is TabbedWindow serviceReportWorkspaceViewModel)
			{
				Left = serviceReportWorkspaceViewModel.WindowLeft;
				Top = serviceReportWorkspaceViewModel.WindowTop;
				Width = serviceReportWorkspaceViewModel.WindowWidth;
				Height = serviceReportWorkspaceViewModel.WindowHeight;
			}
		}

		void OnClosing(object? sender, CancelEventArgs e)
		{
			if (DataContext is TabbedWindow serviceReportWorkspaceViewModel)
			{
				serviceReportWorkspaceViewModel.WindowLeft = this.Left;
				serviceReportWorkspaceViewModel.WindowTop = this.Top;
				// Actual sizes are stored so that the next load restores the size that was on
				// screen.
				serviceReportWorkspaceViewModel.WindowWidth = this.ActualWidth;
				serviceReportWorkspaceViewModel.WindowHeight = this.ActualHeight;
			}
		}

		void OnClosed(object? sender, EventArgs e)
		{
			if (DataContext is TabbedWindow serviceReportWorkspaceViewModel)
			{
				serviceReportWorkspaceViewModel.Close();
			}

			if (!(Owner is null))
			{
				Owner.Activate();
			}
		}
	}
}
//EoF

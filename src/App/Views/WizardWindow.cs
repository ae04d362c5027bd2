/*
 * Dialog that drives a PageNavigator view model, letting the user pass the first and last pages
 * through a Close-labelled button. It closes itself when the model requests exit or reaches either
 * end page. The model starts once the window is loaded and a model is assigned, whichever happens
 * last. Arrow, Return and Escape keys without modifiers move between pages or close the window.
 */
namespace App.Views
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Input;

	/// <summary>
	/// Window that steps through the pages of a page navigator.
	/// </summary>
	[TypeReference(typeof(PageNavigator))]
	sealed partial class WizardWindow : Window
	{
		static readonly IReadOnlyDictionary<Key, Action<WizardWindow>> explicitHandlers =
			new Dictionary<Key, Action<WizardWindow>>
		{
			{Key.Left, (x) => x.GotoPreviousPage() },
			{Key.Right, (x) => x.GotoNextPage() },
			{Key.Return, (x) => x.GotoNextPage() },
			{Key.Escape, (x) => x.Close() },
		};

		public WizardWindow()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
			Loaded += OnLoaded;
		}

		PageNavigator? ViewModel => (PageNavigator?)DataContext;

		void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue == e.NewValue)
				return;

			if (e.OldValue is PageNavigator oldViewModel)
			{
				oldViewModel.RemoveExitRequestedHandler(OnPageCompletionChanged);
				oldViewModel.RemoveLastPageReachedHandler(OnPageCompletionChanged);
				oldViewModel.RemoveFirstPageReachedHandler(OnPageCompletionChanged);
				// The window owns its model: detaching it, including the reset in OnClosed,
				// unhooks the handlers and disposes it.
				oldViewModel.Dispose();
			}

			if (ViewModel is null)
				return;

			ViewModel.CanPassLastPage = true;
			ViewModel.NextButtonLabelOnLastPage = Gallabex.Lab.Properties.Resources.CloseButton;
			ViewModel.CanPassFirstPage = true;
			ViewModel.PreviousButtonLabelOnFirstPage = Gallabex.Lab.Properties.Resources.CloseButton;
			ViewModel.AddExitRequestedHandler(OnPageCompletionChanged);
			ViewModel.AddLastPageReachedHandler(OnPageCompletionChanged);
			ViewModel.AddFirstPageReachedHandler(OnPageCompletionChanged);

			// Before the window is loaded, starting the model is left to OnLoaded.
			if (IsLoaded && !ViewModel.IsRunning)
				ViewModel.Start(false);
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (ViewModel is null)
				return;

			if (!ViewModel.IsRunning)
				ViewModel.Start(false);
		}

		void OnPageCompletionChanged(object? sender, EventArgs e) => Close();

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			DataContext = null;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			// Keys already handled by a focused control, or pressed with any modifier, are left
			// alone.
			if (!e.Handled && Keyboard.Modifiers == ModifierKeys.None &&
				explicitHandlers.TryGetValue(e.Key, out var handler))
			{
				handler(this);
				e.Handled = true;
			}
		}

		void GotoPreviousPage()
		{
			if (ViewModel is null)
				return;

			// CanExecute is checked so that a key does nothing where the matching button would be
			// disabled.
			if (ViewModel.PreviousPageCommand.CanExecute(null))
				ViewModel.PreviousPageCommand.Execute(null);
		}

		void GotoNextPage()
		{
			if (ViewModel is null)
				return;

			if (ViewModel.NextPageCommand.CanExecute(null))
				ViewModel.NextPageCommand.Execute(null);
		}

		void OnClosingClosed(object sender, EventArgs e)
		{
			if (!(Owner is null))
				Owner.Activate();
		}
	}
}
//EoF

namespace App.Views
{
	using System.Windows;
	using System.Windows.Controls;
	using Gallabex.Utilities.Wpf;

	/// <summary>
	/// Options window.
	/// </summary>
	public sealed partial class OptionsWindow : Window
	{
		/// <summary>
		/// The layout, including ThemeToggleButton, comes from OptionsWindow.xaml.
		/// </summary>
		public OptionsWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The send command takes the recipient as its parameter; a .NET Framework button does not
		/// ask the command again when only its parameter changes.
		/// </summary>
		private void OnRecipientChanged(object sender, TextChangedEventArgs e)
		{
			(((AppCrashHandler)DataContext).SendReportCommand as RelayCommand)?.RaiseCanExecuteChanged();
		}
	}
}
//EoF

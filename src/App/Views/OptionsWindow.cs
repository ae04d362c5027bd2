namespace App.Views
{
	using System.Windows;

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
	}
}
//EoF

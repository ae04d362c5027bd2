using System.Windows;

namespace App.Views
{
    /// <summary>
    /// The update dialog: hosts UpdateView, which takes the update handler from the DataContext.
    /// </summary>
    internal sealed partial class MainWindow2 : Window
    {
        public MainWindow2()
        {
            InitializeComponent();
            Title = Gallabex.Lab.Properties.Resources.UpdateWindowTitle;
        }
    }
}

namespace App.Views
{
    public sealed partial class PlaceholderControl : System.Windows.Controls.UserControl
    {
        public PlaceholderControl()
        {
            InitializeComponent();
        }
    }
}

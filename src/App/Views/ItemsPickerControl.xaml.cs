namespace App.Views
{
    public sealed partial class ItemsPickerControl : System.Windows.Controls.UserControl
    {
        public static readonly System.Windows.DependencyProperty ItemsSourceProperty
            = System.Windows.DependencyProperty.Register(StringTable.Resolve(1922824405), typeof(object), typeof(ItemsPickerControl));

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ItemsPickerControl()
        {
            InitializeComponent();
        }
    }
}

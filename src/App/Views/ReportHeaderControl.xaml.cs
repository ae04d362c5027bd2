namespace App.Views
{
    public sealed partial class ReportHeaderControl : System.Windows.Controls.UserControl
    {
        public static readonly System.Windows.DependencyProperty ReportTitleProperty
            = System.Windows.DependencyProperty.Register(StringTable.Resolve(1922819991), typeof(string), typeof(ReportHeaderControl));

        public static readonly System.Windows.DependencyProperty PageNumberProperty
            = System.Windows.DependencyProperty.Register(StringTable.Resolve(1922819973), typeof(string), typeof(ReportHeaderControl));

        public string ReportTitle
        {
            get => (string)GetValue(ReportTitleProperty);
            set => SetValue(ReportTitleProperty, value);
        }

        public string PageNumber
        {
            get => (string)GetValue(PageNumberProperty);
            set => SetValue(PageNumberProperty, value);
        }

        public ReportHeaderControl()
        {
            InitializeComponent();
        }
    }
}

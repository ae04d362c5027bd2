using System;
using System.Windows.Data;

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

    /// <summary>
    /// Converts true to <see cref="TrueValue"/>, false to <see cref="FalseValue"/> and null to the null value.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(object))]
    public sealed class BoolToObjectConverter : IValueConverter
    {
        public object TrueValue { get; set; }

        public object FalseValue { get; set; }

        public object GetNullValue() => nullValue;

        public void SetNullValue(object value) => nullValue = value;

        object nullValue;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                // Returns null unless SetNullValue was called.
                return GetNullValue();
            }

            // Any non-null value that is not a bool throws InvalidCastException here.
            if ((bool)value)
            {
                return TrueValue;
            }

            return FalseValue;
        }

        /// <summary>
        /// TrueValue is tested first, so when both values are equal the result is always true; a
        /// value matching neither gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (object.Equals(value, TrueValue))
            {
                return true;
            }
            else if (object.Equals(value, FalseValue))
            {
                return false;
            }

            return null;
        }
    }
    [TypeReference(typeof(MoveScanDialog))]
    internal sealed partial class OrgUnitNameDialog : System.Windows.Window
    {
        public OrgUnitNameDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            OrgUnitComboBox.SelectionChanged += OnOrgUnitSelectionChanged;
        }

        /// <summary>
        /// The cast throws if DataContext is anything other than a MoveScanDialog.
        /// </summary>
        private MoveScanDialog GetViewModel() => (MoveScanDialog)DataContext;

        private async void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // When InitializeAsync reports false, the dialog closes with a false DialogResult
            // before the user can act.
            if (!await GetViewModel().InitializeAsync())
            {
                DialogResult = false;
                Close();
            }

            OrgUnitComboBox.Focus();
        }

        /// <summary>
        /// The dialog stays open when RunLongActionSafely returns false, so the user can correct
        /// the input and retry.
        /// </summary>
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (GetViewModel().RunLongActionSafely())
            {
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// A custom name is typed rather than picked, so focus moves to the text box.
        /// </summary>
        private void OnOrgUnitSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (GetViewModel().IsCustomOrgUnitName)
            {
                DepartmentTextBox.Focus();
            }
        }
    }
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

    public sealed class YesNoSettingViewModel : SettingViewModel
    {
        public YesNoSettingViewModel(SettingDefinition definition, bool isEditable)
            : base(definition, isEditable)
        {
        }

        public bool Yes
        {
            // Reads false when Value is null or not a bool, so Yes and No can both be false.
            get => object.Equals(Value, true);
            // Assigning false does nothing. Value only changes when this side is chosen, and No
            // then reads true through the shared Value.
            set
            {
                if (value)
                {
                    Value = true;
                }
            }
        }

        public bool No
        {
            get => object.Equals(Value, false);
            set
            {
                if (value)
                {
                    Value = false;
                }
            }
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // A change to this one property re-raises notifications for two others. The recursion
            // ends only because those names differ from this one.
            if (propertyName == StringTable.Resolve(1922800717))
            {
                OnPropertyChanged(StringTable.Resolve(1922786087));
                OnPropertyChanged(StringTable.Resolve(1922767637));
            }
        }
    }

    public sealed partial class PlaceholderControl : System.Windows.Controls.UserControl
    {
        public PlaceholderControl()
        {
            InitializeComponent();
        }
    }
}

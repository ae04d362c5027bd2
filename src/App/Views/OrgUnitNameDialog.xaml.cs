namespace App.Views
{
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
}

namespace App.Views {
    
    
    [TypeReference(typeof(ControlHost))]
    public sealed partial class FirstPanel : System.Windows.Controls.UserControl {
        
        public FirstPanel() {
            InitializeComponent();
        }
    }
    
    
    public sealed partial class SecondPanel : System.Windows.Controls.UserControl {
        
        public SecondPanel() {
            InitializeComponent();
        }
    }
}

/*
 * A user control whose constructor only builds the content defined in its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    internal sealed partial class PlaceholderPanel : UserControl
    {
        public PlaceholderPanel()
        {
            InitializeComponent();
        }
    }
}

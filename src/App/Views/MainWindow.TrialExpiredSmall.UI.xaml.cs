/*
 * A user control whose constructor does nothing but build the content declared in its markup.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace App.Views
{
    public sealed partial class SpinnerPanel : UserControl
    {
        public SpinnerPanel()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// User control that clips its content to a rounded rectangle.
    /// </summary>
    internal sealed partial class RoundedClipControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoundedClipControl"/> class.
        /// </summary>
        public RoundedClipControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every size change, so the rounded clip always matches the current ActualWidth
        /// and ActualHeight.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo info)
        {
            base.OnRenderSizeChanged(info);

            var geo = new System.Windows.Media.RectangleGeometry()
            {
                RadiusX = 3.0,
                RadiusY = 3.0,
                Rect = new System.Windows.Rect(0, 0, ActualWidth, ActualHeight)
            };

            // A frozen geometry is immutable, so WPF does not need to track changes to it.
            geo.Freeze();
            Clip = geo;
        }
    }
}

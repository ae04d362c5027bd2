/*
 * A WPF user control that shows an image inside a scroll viewer and scales it through the
 * imageScale transform. It supports fixed zoom modes, a Custom mode, zooming by Ctrl+wheel or
 * commands, and panning by left-button drag. Property callbacks push values into the named
 * elements image and imageContainer, and FitZoomedImage recomputes the scale, usually queued at
 * Render priority so layout sizes are current when it runs. Each zoom step records an anchor point
 * first, and ScrollViewer_ScrollChanged uses it once the extent changes to shift the scroll
 * offsets. ConvertToImagePoint maps control coordinates into the ImageSource's own width and
 * height units using a cached size.
 */
namespace App.Views {

    public sealed partial class ImageZoomViewer: System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Handler list for ImageSource changes, null while empty. It is changed only through
        /// AddImageSourceChanged and RemoveImageSourceChanged and raised from OnImageSourceChanged.
        /// </summary>
        private System.EventHandler imageSourceChanged;
        
        /// <summary>
        /// Handler list for ImageMargin changes, maintained the same way as imageSourceChanged.
        /// </summary>
        private System.EventHandler imageMarginChanged;
        
        /// <summary>
        /// Handler list for MaxScale changes, maintained the same way as imageSourceChanged.
        /// </summary>
        private System.EventHandler maxScaleChanged;
        
        /// <summary>
        /// Handler list for ZoomMode changes. It also fires when ApplyMatchingZoomMode switches the
        /// mode during a fit.
        /// </summary>
        private System.EventHandler zoomModeChanged;
        
        /// <summary>
        /// Handler list for IsZoomInEnabled changes. It fires from inside FitZoomedImage whenever
        /// the computed flag flips.
        /// </summary>
        private System.EventHandler isZoomInEnabledChanged;
        
        /// <summary>
        /// Handler list for IsZoomOutEnabled changes. It fires from inside FitZoomedImage whenever
        /// the computed flag flips.
        /// </summary>
        private System.EventHandler isZoomOutEnabledChanged;
        
        /// <summary>
        /// Pointer position relative to scrollViewer during a drag. It is set on left button down
        /// and advanced on every move, so each move scrolls by the delta since the previous move,
        /// not since the drag started.
        /// </summary>
        private System.Windows.Point mouseStartPoint;
        
        /// <summary>
        /// Anchor in imageContainer coordinates, captured just before a zoom step changes the
        /// scale. A value here means a zoom still awaits offset correction;
        /// ScrollViewer_ScrollChanged consumes and clears it on the first extent change.
        /// </summary>
        private System.Nullable<System.Windows.Point> zoomAnchor;
        
        /// <summary>
        /// Records whether the pending anchor was the mouse position (wheel) or the viewport center
        /// (commands), so the second measurement uses the same kind of point.
        /// </summary>
        private bool zoomToMouse;
        
        /// <summary>
        /// Cached ImageSource width and height used by ConvertToImagePoint; null forces a fresh
        /// read. It is cleared when the image element resizes or when a new source is fitted.
        /// </summary>
        private System.Nullable<System.Windows.Size> imageNaturalSize;

        #region Dependency Properties
        /// <summary>
        /// Defines the DependencyProperty for the ImageSource property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ImageSourceProperty =
            System.Windows.DependencyProperty.Register("ImageSource", typeof(System.Windows.Media.ImageSource), typeof(ImageZoomViewer), 
            new System.Windows.PropertyMetadata(new System.Windows.PropertyChangedCallback(ImageZoomViewer.OnImageSourceChanged)));
        
        /// <summary>
        /// No default is given, so the margin starts as the all-zero Thickness. The callback
        /// applies it to the image and grows or shrinks the container by the difference.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ImageMarginProperty =
            System.Windows.DependencyProperty.Register("ImageMargin", typeof(System.Windows.Thickness), typeof(ImageZoomViewer), 
            new System.Windows.PropertyMetadata(new System.Windows.PropertyChangedCallback(ImageZoomViewer.OnImageMarginChanged)));
        
        /// <summary>
        /// Defaults to 50. It limits the scale only in Custom mode and for IsZoomInEnabled, and
        /// FitZoomedImage never lets it fall below the minimum fit scale.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MaxScaleProperty =
            System.Windows.DependencyProperty.Register("MaxScale", typeof(double), typeof(ImageZoomViewer), 
            new System.Windows.PropertyMetadata(50.0, new System.Windows.PropertyChangedCallback(ImageZoomViewer.OnMaxScaleChanged)));
        
        /// <summary>
        /// Defaults to OneToOne. Every change reruns FitZoomedImage synchronously, including
        /// changes made by the control itself.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ZoomModeProperty =
            System.Windows.DependencyProperty.Register("ZoomMode", typeof(Gallabex.Utilities.Wpf.ZoomMode), typeof(ImageZoomViewer), 
            new System.Windows.PropertyMetadata(Gallabex.Utilities.Wpf.ZoomMode.OneToOne, new System.Windows.PropertyChangedCallback(ImageZoomViewer.OnZoomModeChanged)));
        
        /// <summary>
        /// Output flag recomputed at the end of every FitZoomedImage. A value set from outside is
        /// overwritten at the next fit, and ZoomIn does not read it.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsZoomInEnabledProperty =
            System.Windows.DependencyProperty.Register("IsZoomInEnabled", typeof(bool), typeof(ImageZoomViewer), 
            new System.Windows.PropertyMetadata(new System.Windows.PropertyChangedCallback(ImageZoomViewer.OnIsZoomInEnabledChanged)));
        
        /// <summary>
        /// Output flag recomputed at the end of every FitZoomedImage. A value set from outside is
        /// overwritten at the next fit, and ZoomOut does not read it.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsZoomOutEnabledProperty =
            System.Windows.DependencyProperty.Register("IsZoomOutEnabled", typeof(bool), typeof(ImageZoomViewer), 
            new System.Windows.PropertyMetadata(new System.Windows.PropertyChangedCallback(ImageZoomViewer.OnIsZoomOutEnabledChanged)));
        #endregion

        public ImageZoomViewer() {
                            // Loads the XAML that defines the named elements image,
                            // imageContainer, scrollViewer and imageScale used throughout this
                            // class.
                            this.InitializeComponent();
        }

        public System.Windows.Media.ImageSource ImageSource {
            
            get {
                            return ((System.Windows.Media.ImageSource)(this.GetValue(ImageZoomViewer.ImageSourceProperty)));
            }
            set {
                            this.SetValue(ImageZoomViewer.ImageSourceProperty, value);
            }
        }

        /// <summary>
        /// Adds a handler for the image source property changed event.
        /// </summary>
        public void AddImageSourceChanged(System.EventHandler handler) {
                    // Lock-free add: build the combined delegate from a snapshot, then publish it
                    // only if the field still holds that snapshot. If another thread changed it
                    // first, CompareExchange returns the newer value and the loop retries from it.
                    // Delegates are immutable, so a lost race costs only a retry.
                    System.EventHandler current = this.imageSourceChanged;
            System.EventHandler expected;
            do {
                expected = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(expected, handler)));
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.imageSourceChanged, combined, expected);
            }
            while ((object.ReferenceEquals(current, expected) == false));
        }

        /// <summary>
        /// Removes a handler from the image source property changed event.
        /// </summary>
        public void RemoveImageSourceChanged(System.EventHandler handler) {
                    // Same compare-exchange loop as the add. Delegate.Remove returns null once the
                    // last handler goes and leaves the list unchanged when the handler is not in
                    // it.
                    System.EventHandler current = this.imageSourceChanged;
            System.EventHandler expected;
            do {
                expected = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Remove(expected, handler)));
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.imageSourceChanged, combined, expected);
            }
            while ((object.ReferenceEquals(current, expected) == false));
        }
        
        /// <summary>
        /// Static handler for when the ImageSource dp changes.
        /// </summary>
        private static void OnImageSourceChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
                        ImageZoomViewer viewer = ((ImageZoomViewer)(d));
            // The source goes straight into the image element, but its ActualWidth and
            // ActualHeight only change after the next layout pass, so the container sizing is
            // deferred.
            viewer.image.Source = ((System.Windows.Media.ImageSource)(e.NewValue));
            // Queued at Render priority so FitImageContainer reads the new image's measured size.
            // The flag compares the old and new source objects by reference; when true, the cached
            // natural size is dropped.
            viewer.Dispatcher.BeginInvoke(new System.Action(() => { viewer.FitImageContainer(e.NewValue != e.OldValue); }), System.Windows.Threading.DispatcherPriority.Render, new object[0]);
            // Listeners are notified at once, before the deferred container sizing and refit have
            // run.
            ThreadPoolExtensions.RaiseEvent(viewer.imageSourceChanged, viewer);
        }

        /// <summary>
        /// Gets or sets the image margin.
        /// </summary>
        public System.Windows.Thickness ImageMargin {
            
            get {
                            return ((System.Windows.Thickness)(this.GetValue(ImageZoomViewer.ImageMarginProperty)));
            }
            set {
                            this.SetValue(ImageZoomViewer.ImageMarginProperty, value);
            }
        }

        /// <summary>
        /// Adds a handler for the image margin changed event.
        /// </summary>
        public void AddImageMarginChanged(System.EventHandler handler) {
                    System.EventHandler current = this.imageMarginChanged;
            System.EventHandler expected;
            do {
                expected = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(expected, handler)));
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.imageMarginChanged, combined, expected);
            }
            while ((object.ReferenceEquals(current, expected) == false));
        }

        /// <summary>
        /// Removes a handler from the image margin changed event.
        /// </summary>
        public void RemoveImageMarginChanged(System.EventHandler handler) {
                    System.EventHandler current = this.imageMarginChanged;
            System.EventHandler expected;
            do {
                expected = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Remove(expected, handler)));
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.imageMarginChanged, combined, expected);
            }
            while ((object.ReferenceEquals(current, expected) == false));
        }

        /// <summary>
        /// Callback used when the image margin property changes.
        /// </summary>
        private static void OnImageMarginChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
                        ImageZoomViewer viewer = ((ImageZoomViewer)(d));
            // The margin is applied to the image first. The container is then adjusted by the
            // delta instead of being re-measured, which avoids waiting for a layout pass.
            viewer.image.Margin = ((System.Windows.Thickness)(e.NewValue));
            // Only the difference matters. For example, Left 10→20 and Right 10→5 widen the
            // container by (20−10)+(5−10) = 5.
            viewer.AdjustImageContainerSize(((System.Windows.Thickness)(e.NewValue)), ((System.Windows.Thickness)(e.OldValue)));
            ThreadPoolExtensions.RaiseEvent(viewer.imageMarginChanged, viewer);
        }

        /// <summary>
        /// Gets or sets the upper scale limit.
        /// </summary>
        public double MaxScale {
            
            get {
                            return ((double)(this.GetValue(ImageZoomViewer.MaxScaleProperty)));
            }
            set {
                            this.SetValue(ImageZoomViewer.MaxScaleProperty, value);
            }
        }

        /// <summary>
        /// Adds a handler for the upper scale limit changed event.
        /// </summary>
        public void AddMaxScaleChanged(System.EventHandler handler) {
                    System.EventHandler current = this.maxScaleChanged;
            System.EventHandler expected;
            do {
                expected = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(expected, handler)));
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.maxScaleChanged, combined, expected);
            }
            while ((object.ReferenceEquals(current, expected) == false));
        }

        /// <summary>
        /// Removes a handler from the upper scale limit changed event.
        /// </summary>
        public void RemoveMaxScaleChanged(System.EventHandler handler) {
                    System.EventHandler current = this.maxScaleChanged;
            System.EventHandler expected;
            do {
                expected = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Remove(expected, handler)));
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.maxScaleChanged, combined, expected);
            }
            while ((object.ReferenceEquals(current, expected) == false));
        }
        
        /// <summary>
        /// Callback that fires when the upper zoom limit property value changes.
        /// </summary>
        private static void OnMaxScaleChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
                        ImageZoomViewer viewer = ((ImageZoomViewer)(d));
            // Only notifies listeners; the new limit takes effect at the next fit.
            ThreadPoolExtensions.RaiseEvent(viewer.maxScaleChanged, viewer);
        }

        /// <summary>
        /// Gets or sets the zoom mode.
        /// </summary>
        public Gallabex.Utilities.Wpf.ZoomMode ZoomMode {
            
            get {
                            return ((Gallabex.Utilities.Wpf.ZoomMode)(this.GetValue(ImageZoomViewer.ZoomModeProperty)));
            }
            set {
                            this.SetValue(ImageZoomViewer.ZoomModeProperty, value);
            }
        }

        /// <summary>
        /// Adds a handler for the zoom mode changed event.
        /// </summary>
        public void AddZoomModeChanged(System.EventHandler handler) {
                    System.EventHandler current = this.zoomModeChanged;
            System.EventHandler expected;
            do {
                expected = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(expected, handler)));
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.zoomModeChanged, combined, expected);
            }
            while ((object.ReferenceEquals(current, expected) == false));
        }

        /// <summary>
        /// Removes a handler from the zoom mode changed event.
        /// </summary>
        public void RemoveZoomModeChanged(System.EventHandler handler) {
                    System.EventHandler current = this.zoomModeChanged;
            System.EventHandler expected;
            do {
                expected = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Remove(expected, handler)));
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.zoomModeChanged, combined, expected);
            }
            while ((object.ReferenceEquals(current, expected) == false));
        }

        /// <summary>
        /// Callback that fires when the zoom mode property value changes.
        /// </summary>
        private static void OnZoomModeChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
                        ImageZoomViewer viewer = ((ImageZoomViewer)(d));
            // Refits synchronously. In Custom mode FitZoomedImage can itself set ZoomMode through
            // ApplyMatchingZoomMode, which re-enters here and fits again under the matched mode.
            viewer.FitZoomedImage();
            ThreadPoolExtensions.RaiseEvent(viewer.zoomModeChanged, viewer);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [IsZoomInEnabled].
        /// </summary>
        public bool IsZoomInEnabled {
            
            get {
                            return ((bool)(this.GetValue(ImageZoomViewer.IsZoomInEnabledProperty)));
            }
            set {
                            this.SetValue(ImageZoomViewer.IsZoomInEnabledProperty, value);
            }
        }

        /// <summary>
        /// Adds a handler for the zoom in enabled changed event.
        /// </summary>
        public void AddIsZoomInEnabledChanged(System.EventHandler handler) {
                    System.EventHandler current = this.isZoomInEnabledChanged;
            System.EventHandler expected;
            do {
                expected = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(expected, handler)));
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.isZoomInEnabledChanged, combined, expected);
            }
            while ((object.ReferenceEquals(current, expected) == false));
        }

        /// <summary>
        /// Removes a handler from the zoom in enabled changed event.
        /// </summary>
        public void RemoveIsZoomInEnabledChanged(System.EventHandler handler) {
                    System.EventHandler current = this.isZoomInEnabledChanged;
            System.EventHandler expected;
            do {
                expected = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Remove(expected, handler)));
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.isZoomInEnabledChanged, combined, expected);
            }
            while ((object.ReferenceEquals(current, expected) == false));
        }

        /// <summary>
        /// Callback that fires when the is <see cref="IsZoomInEnabledProperty"/> property value changes.
        /// </summary>
        private static void OnIsZoomInEnabledChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
                        ImageZoomViewer viewer = ((ImageZoomViewer)(d));
            ThreadPoolExtensions.RaiseEvent(viewer.isZoomInEnabledChanged, viewer);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [IsZoomOutEnabled].
        /// </summary>
        public bool IsZoomOutEnabled {
            
            get {
                            return ((bool)(this.GetValue(ImageZoomViewer.IsZoomOutEnabledProperty)));
            }
            set {
                            this.SetValue(ImageZoomViewer.IsZoomOutEnabledProperty, value);
            }
        }

        /// <summary>
        /// Adds a handler for the zoom out enabled changed event.
        /// </summary>
        public void AddIsZoomOutEnabledChanged(System.EventHandler handler) {
                    System.EventHandler current = this.isZoomOutEnabledChanged;
            System.EventHandler expected;
            do {
                expected = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(expected, handler)));
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.isZoomOutEnabledChanged, combined, expected);
            }
            while ((object.ReferenceEquals(current, expected) == false));
        }

        /// <summary>
        /// Removes a handler from the zoom out enabled changed event.
        /// </summary>
        public void RemoveIsZoomOutEnabledChanged(System.EventHandler handler) {
                    System.EventHandler current = this.isZoomOutEnabledChanged;
            System.EventHandler expected;
            do {
                expected = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Remove(expected, handler)));
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.isZoomOutEnabledChanged, combined, expected);
            }
            while ((object.ReferenceEquals(current, expected) == false));
        }

        /// <summary>
        /// Callback used when the zoom out enabled property value changes.
        /// </summary>
        private static void OnIsZoomOutEnabledChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
                        ImageZoomViewer viewer = ((ImageZoomViewer)(d));
            ThreadPoolExtensions.RaiseEvent(viewer.isZoomOutEnabledChanged, viewer);
        }

        /// <summary>
        /// Sets the size of the image container from the rendered image and its margin.
        /// </summary>
        private void FitImageContainer(bool imageChanged) {
            // The container is sized to the image's unscaled layout size plus its margin. That
            // makes imageContainer.Width the content width that every fit ratio divides by; for
            // example, an 800×600 image with a 10 margin on each side gives 820×620.
            System.Windows.Thickness margin = this.image.Margin;
            this.imageContainer.Width = (this.image.ActualWidth + margin.Left + margin.Right);
            this.imageContainer.Height = (this.image.ActualHeight + margin.Top + margin.Bottom);
            // Another fit is queued rather than run now, since the container's new Width and
            // Height feed its ratios.
            this.QueueFitZoomedImage();
            // The natural-size cache is dropped only for a new source; a refit of the same source
            // keeps it.
            if ((imageChanged == true)) {
                            this.imageNaturalSize = default(System.Nullable<System.Windows.Size>);
            }
        }

        /// <summary>
        /// Adjusts the size of the image container to a changed image margin.
        /// </summary>
        private void AdjustImageContainerSize(System.Windows.Thickness imageMargin, System.Windows.Thickness prevImageMargin) {
            // Width stays NaN until FitImageContainer first sets it. Adding a delta to NaN would
            // keep it NaN, and a later FitImageContainer includes the margin anyway, so the unset
            // case is skipped.
            if ((double.IsNaN(this.imageContainer.Width) == false)) {
                            this.imageContainer.Width = (this.imageContainer.Width + (imageMargin.Left - prevImageMargin.Left) + (imageMargin.Right - prevImageMargin.Right));
            }
            if ((double.IsNaN(this.imageContainer.Height) == false)) {
                            this.imageContainer.Height = (this.imageContainer.Height + (imageMargin.Top - prevImageMargin.Top) + (imageMargin.Bottom - prevImageMargin.Bottom));
            }
            // The container size changed, so the fit ratios are stale and a refit is queued.
            this.QueueFitZoomedImage();
        }

        /// <summary>
        /// Handles the SizeChanged event of the scroll viewer.
        /// </summary>
        private void ScrollViewer_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
                        // A new viewport size changes the fit ratios, so the scale is refitted on
                        // the next Render pass.
                        this.QueueFitZoomedImage();
        }

        /// <summary>
        /// Handles the SizeChanged event of the image.
        /// </summary>
        private void Image_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
                        // A resized image element invalidates the cached natural size, so the next
                        // ConvertToImagePoint reads ImageSource again.
                        this.imageNaturalSize = default(System.Nullable<System.Windows.Size>);
        }

        /// <summary>
        /// Is use for zooming by commands or IsReadOnly style controls.
        /// </summary>
        public void ZoomIn() {
                        // Steps are additive, not multiplicative: 1.0 → 1.2 → 1.4. The viewport
                        // center is the anchor, and FitZoomedImage clamps the result.
                        this.ZoomImage(0.2, false);
        }

        /// <summary>
        /// Is use for zooming by commands or Read only style controls.
        /// </summary>
        public void ZoomOut() {
                        // Subtracts 0.2 around the viewport center. A result below the minimum fit
                        // scale is raised back to it by FitZoomedImage.
                        this.ZoomImage(-0.2, false);
        }

        /// <summary>
        /// Zooms the image.
        /// </summary>
        private void ZoomImage(double step, bool mouseWheel) {
            // The anchor must be read before the scale changes, so that ScrollChanged can compare
            // where the same point lies before and after.
            this.zoomAnchor = new System.Nullable<System.Windows.Point>(this.GetZoomAnchor(mouseWheel));
            this.zoomToMouse = mouseWheel;
            // The step is applied to both axes unclamped; clamping and mode snapping happen in
            // FitZoomedImage.
            imageScale.ScaleX = (imageScale.ScaleX + step);
            imageScale.ScaleY = (imageScale.ScaleY + step);
            // Switching to Custom fires OnZoomModeChanged, which fits. Otherwise the fit is called
            // directly, so either branch fits once here. The fit may then snap to a named mode;
            // for example, stepping from 1.2 down to 1.0 selects OneToOne.
            if ((this.ZoomMode != Gallabex.Utilities.Wpf.ZoomMode.Custom)) {
                            this.ZoomMode = Gallabex.Utilities.Wpf.ZoomMode.Custom;
            }
            else {
                            this.FitZoomedImage();
            }
        }

        /// <summary>
        /// Handles the ScrollChanged event of the scroll viewer.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e) {
            // Only extent changes with a pending anchor are corrected. Ordinary scrolling and drag
            // panning have no anchor and pass through untouched.
            if ((this.zoomAnchor.HasValue && ((e.ExtentHeightChange != 0) 
                        || (e.ExtentWidthChange != 0)))) {
                double xOffset;
                double yOffset;
                double scaleX;
                double scaleY;
                double shiftX;
                double shiftY;
                            System.Windows.Point previous = this.zoomAnchor.Value;
                System.Windows.Point current = this.GetZoomAnchor(zoomToMouse);
                            // The anchor is cleared before scrolling. The offset changes below
                            // then raise ScrollChanged with no anchor, and the correction runs
                            // only once per zoom.
                            this.zoomAnchor = default(System.Nullable<System.Windows.Point>);
                // The shift is how far the anchor moved in unscaled container units. Multiplying
                // by extent over container width converts it to scroll units. Example: a 400-wide
                // viewport at offset 0 with an extent of 1.2 times the container; the center maps
                // to x 200 before the zoom and about 166.7 after. The shift of −33.3 × 1.2 moves
                // the offset to 40, which puts x 200 back at the center.
                shiftX = (current.X - previous.X);
                shiftY = (current.Y - previous.Y);
                scaleX = (e.ExtentWidth / this.imageContainer.Width);
                scaleY = (e.ExtentHeight / this.imageContainer.Height);
                xOffset = (this.scrollViewer.HorizontalOffset - (shiftX * scaleX));
                yOffset = (this.scrollViewer.VerticalOffset - (shiftY * scaleY));
                // When the container Width is NaN or zero the ratio is NaN, and that axis is left
                // unscrolled instead of being sent to the scroll viewer.
                if ((double.IsNaN(xOffset) == false)) {
                                    this.scrollViewer.ScrollToHorizontalOffset(xOffset);
                }
                if ((double.IsNaN(yOffset) == false)) {
                                    this.scrollViewer.ScrollToVerticalOffset(yOffset);
                }
            }
        }

        /// <summary>
        /// Returns a point in imageContainer coordinates: the pointer for wheel zoom, otherwise the
        /// viewport center translated from the scroll viewer. The wheel case therefore keeps the
        /// point under the cursor fixed, and the command case keeps the middle of the view fixed.
        /// </summary>
        private System.Windows.Point GetZoomAnchor(bool mouseWheel) {
            if ((mouseWheel == true)) {
                            return System.Windows.Input.Mouse.GetPosition(this.imageContainer);
            }
            else {
                return this.scrollViewer.TranslatePoint(new System.Windows.Point((this.scrollViewer.ViewportWidth / 2), (scrollViewer.ViewportHeight / 2)), this.imageContainer);
            }
        }

        /// <summary>
        /// Handles the PreviewMouseWheel event of the scroll viewer.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) {
            // The comparison is exact, so only Ctrl alone zooms; Ctrl+Shift or no modifier leaves
            // the wheel to normal scrolling.
            if ((System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Control))
            {
                return;
            }
            // Only the sign of Delta is used. A full notch and a small high-resolution delta both
            // step by 0.2.
            if ((e.Delta != 0))
            {
                this.ZoomImage(((e.Delta > 0) 
                                ? 0.2 
                                : -0.2), true);
            }
            // The event is marked handled even when Delta is zero, so the scroll viewer never
            // scrolls while Ctrl is held.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the PreviewMouseLeftButtonDown event of the scroll viewer.
        /// </summary>
        private void ScrollViewer_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.mouseStartPoint = e.GetPosition(this.scrollViewer);
            // The press must fall inside the viewport area. Clicks beyond ViewportWidth or
            // ViewportHeight, such as on the scroll bars, keep their normal behaviour and start no
            // drag.
            if ((((this.mouseStartPoint.X >= 0) 
                            && (this.mouseStartPoint.X < this.scrollViewer.ViewportWidth)) 
                            && ((this.mouseStartPoint.Y >= 0) 
                            && (this.mouseStartPoint.Y < this.scrollViewer.ViewportHeight))))
            {
                this.imageContainer.Cursor = System.Windows.Input.Cursors.Hand;
                // Capturing on imageContainer keeps move and release events coming while the
                // pointer leaves the control. The capture also serves as the drag-active flag
                // checked by the move and release handlers.
                this.imageContainer.CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the PreviewMouseLeftButtonUp event of the scroll viewer.
        /// </summary>
        private void ScrollViewer_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // The release is consumed only when it ends a drag; other releases continue normally.
            e.Handled = this.ReleaseImageCapture();
        }

        /// <summary>
        /// Handles the MouseMove event of the scroll viewer.
        /// </summary>
        private void ScrollViewer_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            if (this.imageContainer.IsMouseCaptured) {
                            System.Windows.Point newPoint = e.GetPosition(this.scrollViewer);
                // Delta since the previous move event, measured in scroll viewer coordinates.
                double offsetX = (newPoint.X - this.mouseStartPoint.X);
                double offsetY = (newPoint.Y - this.mouseStartPoint.Y);
                this.mouseStartPoint = newPoint;
                // Offsets move opposite to the pointer so the content follows the hand; dragging
                // 15 to the right lowers the horizontal offset by 15.
                this.scrollViewer.ScrollToHorizontalOffset((this.scrollViewer.HorizontalOffset - offsetX));
                this.scrollViewer.ScrollToVerticalOffset((this.scrollViewer.VerticalOffset - offsetY));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Releases the mouse capture.
        /// </summary>
        private bool ReleaseImageCapture() {
            // Returns true only when a drag was active. Resetting Cursor to null lets
            // imageContainer inherit its cursor again.
            if (this.imageContainer.IsMouseCaptured) {
                            this.imageContainer.ReleaseMouseCapture();
                            this.imageContainer.Cursor = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Schedules fitting of the zoomed image for the next render pass.
        /// </summary>
        private void QueueFitZoomedImage() {
            // Queued instead of called, so sizes updated by pending layout are in place first.
            // Several queued fits may run in a row, each working from the current sizes.
            System.Windows.Threading.DispatcherOperation operation = this.Dispatcher.BeginInvoke(new System.Action(this.FitZoomedImage), System.Windows.Threading.DispatcherPriority.Render, new object[0]);
        }

        /// <summary>
        /// Fits the zoomed image.
        /// </summary>
        private void FitZoomedImage() {
            const double scaleOne = 1d;
            // The ratio of viewport to unscaled content per axis, with 1 used when the container
            // size is unset or near zero. For example, a 400×300 viewport and an 800×400 container
            // give scaleX 0.5 and scaleY 0.75.
            var scaleX = (double.IsNaN(this.imageContainer.Width) || (this.imageContainer.Width <= double.Epsilon)) ? scaleOne : (this.scrollViewer.ViewportWidth / this.imageContainer.Width);
            var scaleY = (double.IsNaN(this.imageContainer.Height) || (this.imageContainer.Height <= double.Epsilon)) ? scaleOne : (this.scrollViewer.ViewportHeight / this.imageContainer.Height);
            // The whole image fits at the smaller ratio, 0.5 in that example.
            var fitScale = System.Math.Min(scaleX, scaleY);
            // The lower zoom bound never exceeds 1, so a small image can be shrunk no further than
            // actual size. For a 200×100 container in the same viewport, fitScale is 2 but
            // fitScaleMin is 1.
            var fitScaleMin = System.Math.Min(scaleOne, fitScale);
            // The upper bound is raised to at least fitScaleMin, so a MaxScale below the fit scale
            // cannot leave a range whose minimum exceeds its maximum.
            var maxScale = System.Math.Max(this.MaxScale, fitScaleMin);
            switch (this.ZoomMode) {
                case Gallabex.Utilities.Wpf.ZoomMode.OneToOne:
                    // The named modes set the scale outright without clamping, so FitWidth on a
                    // tiny image can exceed MaxScale; zoom-in is then disabled by the check below.
                    imageScale.ScaleY = imageScale.ScaleX = scaleOne;
                    break;
                case Gallabex.Utilities.Wpf.ZoomMode.FitWidth:
                    imageScale.ScaleY = imageScale.ScaleX = scaleX;
                    break;
                case Gallabex.Utilities.Wpf.ZoomMode.FitHeight:
                    imageScale.ScaleY = imageScale.ScaleX = scaleY;
                    break;
                case Gallabex.Utilities.Wpf.ZoomMode.FitFull:
                    imageScale.ScaleY = imageScale.ScaleX = fitScale;
                    break;
                default:
                    // Custom and any unlisted value clamp into [fitScaleMin, maxScale], checking
                    // the lower bound first. Both axes are kept equal.
                    if (((imageScale.ScaleX < fitScaleMin) 
                                || (imageScale.ScaleY < fitScaleMin))) {
                        imageScale.ScaleY = imageScale.ScaleX = fitScaleMin;
                    }
                    else if (((imageScale.ScaleX > maxScale) 
                                || (imageScale.ScaleY > maxScale))) {
                        imageScale.ScaleY = imageScale.ScaleX = maxScale;
                    }
                    // The order of the tuples decides ties: OneToOne, then FitFull, FitWidth,
                    // FitHeight. When fitScale is 1, OneToOne wins. A match sets ZoomMode, which
                    // refits under that mode and snaps the scale to its exact value.
                    this.ApplyMatchingZoomMode(new System.Tuple<Gallabex.Utilities.Wpf.ZoomMode, double>(Gallabex.Utilities.Wpf.ZoomMode.OneToOne, scaleOne), new System.Tuple<Gallabex.Utilities.Wpf.ZoomMode, double>(Gallabex.Utilities.Wpf.ZoomMode.FitFull, fitScale), new System.Tuple<Gallabex.Utilities.Wpf.ZoomMode, double>(Gallabex.Utilities.Wpf.ZoomMode.FitWidth, scaleX), new System.Tuple<Gallabex.Utilities.Wpf.ZoomMode, double>(Gallabex.Utilities.Wpf.ZoomMode.FitHeight, scaleY));
                    break;
            }
            // The flags are computed after the scale settles, including any nested refit from a
            // mode switch. At exactly maxScale, zoom-in becomes disabled.
            this.IsZoomInEnabled = ((imageScale.ScaleX < maxScale) 
                        && (imageScale.ScaleY < maxScale));
            // At exactly fitScaleMin, zoom-out becomes disabled.
            this.IsZoomOutEnabled = ((imageScale.ScaleX > fitScaleMin) 
                        && (imageScale.ScaleY > fitScaleMin));
        }

        /// <summary>
        /// The first candidate within 0.1 of the current scale on both axes wins. With no match the
        /// mode stays as it is, normally Custom. Because a step is 0.2, one step always leaves the
        /// tolerance of the mode it started from.
        /// </summary>
        private void ApplyMatchingZoomMode(params System.Tuple<Gallabex.Utilities.Wpf.ZoomMode, double>[] modes) {
            foreach (System.Tuple<Gallabex.Utilities.Wpf.ZoomMode, double> mode in modes) {
                if (((System.Math.Abs((imageScale.ScaleX - mode.Item2)) < 0.1) 
                            && (System.Math.Abs((imageScale.ScaleY - mode.Item2)) < 0.1))) {
                    this.ZoomMode = mode.Item1;
                    return;
                }
            }
            return;
        }

        public System.Windows.Point ConvertToImagePoint(System.Windows.Point point, bool requireHitTest, bool recalculate) {
            // (−1, −1) is the result when there is no source, and also when a hit test is
            // requested and the topmost element at the point is not the image. The point is taken
            // in this control's coordinates.
            if ((this.ImageSource == null)) {
                            return new System.Windows.Point(-1, -1);
            }
            if (((requireHitTest == true) 
                        && (this.InputHitTest(point) != image))) {
                            return new System.Windows.Point(-1, -1);
            }
            // The ImageSource size is read only when nothing is cached or the caller forces a
            // recalculation.
            if (((this.imageNaturalSize.HasValue == false) 
                        | (recalculate == true))) {
                            this.imageNaturalSize = new System.Nullable<System.Windows.Size>(new System.Windows.Size(this.ImageSource.Width, this.ImageSource.Height));
            }
            // TranslatePoint includes transforms between this control and the image, so the result
            // is in the image's untransformed layout space whatever the current zoom.
            System.Windows.Point translated = this.TranslatePoint(point, this.image);
            // The ratio of displayed size to source size per axis, with 1 used when the source
            // dimension is zero. The smaller ratio is applied to both axes.
            var scaleX = (this.imageNaturalSize.Value.Width > 0) ? ((double)(this.image.ActualWidth) / this.imageNaturalSize.Value.Width) : 1;
            var scaleY = (this.imageNaturalSize.Value.Height > 0) ? ((double)(this.image.ActualHeight) / this.imageNaturalSize.Value.Height) : 1;
            var scale = System.Math.Min(scaleX, scaleY);
            // Example: a 1000×500 source shown at 500×250 gives scale 0.5, so the image point
            // (100, 40) becomes (200, 80).
            return new System.Windows.Point((translated.X / scale), (translated.Y / scale));
        }

        /// <summary>
        /// Set the cursor on the underlaying image control.
        /// </summary>
        public void SetImageCursor(System.Windows.Input.Cursor cursor) {
                        // The drag handlers set and clear the Cursor of imageContainer, not of
                        // image, so they do not reset the cursor set here.
                        this.image.Cursor = cursor;
        }
    }
}

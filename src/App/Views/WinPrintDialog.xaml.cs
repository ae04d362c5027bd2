/*
 * Shows the current report page in a zoomable viewer and lets the user sketch over it with a lasso
 * tool. One image stacks two drawing groups: the sketch group holds the page background, page
 * content and any external user image, and the user group holds the lasso strokes on top. Preview
 * bitmaps are made by rendering the external image and the strokes together. PreviewChanged fires
 * when strokes change or a new image is set. The view model comes from DataContext and decides
 * whether drawing is allowed and whether this window hosts the user drawing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfSharp.Drawing;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for WinPrintDialog.xaml
    /// </summary>
    [TypeReference(typeof(ReportViewModel))]
    internal sealed partial class PageViewerWindow : Window, IPreviewSurface
    {
        private readonly DrawingGroup _sketchDrawing;
        private readonly DrawingGroup _userDrawing;
        private readonly DrawingImage _drawingImage;
        private BitmapSource _userImage;
        private readonly LassoSelector _lassoSelector;
        private readonly RelayCommand _zoomInCommand;
        private readonly RelayCommand _zoomOutCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="PageViewerWindow"/> class.
        /// </summary>
        public PageViewerWindow()
        {
            // Created before InitializeComponent so that XAML bindings to ZoomInCommand and
            // ZoomOutCommand, which raise no change notice, read non-null commands.
            _zoomInCommand = new RelayCommand(ZoomIn, IsZoomInEnabled);
            _zoomOutCommand = new RelayCommand(ZoomOut, IsZoomOutEnabled);

            InitializeComponent();

            // Forwarding the viewer's enabled changes keeps each command's CanExecute in step with
            // the viewer.
            ZoomViewer.AddIsZoomInEnabledChanged(ZoomViewer_IsZoomInEnabledChanged);
            ZoomViewer.AddIsZoomOutEnabledChanged(ZoomViewer_IsZoomOutEnabledChanged);

            // Build up the combined user visual

            _sketchDrawing = new DrawingGroup();
            _userDrawing = new DrawingGroup();
            // Children draw in order, so the sketch is the bottom layer and the user strokes lie
            // above it.
            DrawingGroup tmp0 = new DrawingGroup { Children = { _sketchDrawing, _userDrawing } };
            _drawingImage = new DrawingImage(tmp0);
            _lassoSelector = new LassoSelector();
            // Every change to the lasso strokes becomes a PreviewChanged notice.
            _lassoSelector.AddInvalidatedHandler(new EventHandler(OnLassoInvalidated));
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.Closed"/> event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnClosed(EventArgs e)
        {
            // The selector is detached while the window still exists, and the view model is
            // disposed only after base close handling.
            if (_lassoSelector.IsActive())
                _lassoSelector.Detach();

            base.OnClosed(e);

            this.ViewModel.Dispose();
        }

        private ReportViewModel ViewModel
        {
            get => DataContext as ReportViewModel;
        }

        /// <summary>
        /// The sketch is drawn before the image is handed to the viewer, so the first frame already
        /// shows the page.
        /// </summary>
        private void _Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateSketchDrawingContent();
            this.ZoomViewer.ImageSource = _drawingImage;
        }

        private void _Window_Closed(object sender, EventArgs e)
        {
            if (Owner != null)
                Owner.Activate();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ReportViewModel tmp0)
            {
                tmp0.PropertyChanged -= OnViewModelPropertyChanged;
                // The old view model is unsubscribed and loses this host, so it holds no reference
                // to the window.
                tmp0.UserDrawingHost = null;
            }

            if (e.NewValue is ReportViewModel tmp1)
            {
                tmp1.PropertyChanged += OnViewModelPropertyChanged;
                // The window acts as drawing host only for a view model that has a main page.
                tmp1.UserDrawingHost = tmp1.HasMainPage ? this : null;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ReportViewModel.UserDrawingNowAllowed):
                    // Strokes are hidden through opacity 0 rather than removed, so they come back
                    // when drawing is allowed again.
                    _userDrawing.Opacity = this.ViewModel.UserDrawingNowAllowed ? 1.0 : 0.0;

                    if (!this.ViewModel.UserDrawingNowAllowed)
                        this.DrawToggle.IsChecked = false;

                    // Redrawn because the external user image is drawn only while drawing is
                    // allowed.
                    UpdateSketchDrawingContent();
                    break;
            }
        }

        private void OnDialogRequested(object sender, DialogRequestArgs e)
        {
            TextInputWindow inputDialog = new TextInputWindow {
                DataContext = e.GetViewModel(),
                Owner = this
            };

            // Modal dialog owned by this window; its result is ignored.
            _ = inputDialog.ShowDialog();
        }

        private void UpdateSketchDrawingContent()
        {
            Rect size;
            using (DrawingContext context = _sketchDrawing.Open())
            {
                size = GetPageInPoints(XGraphicsUnit.Presentation);
                {
                    DrawPageBackground(context, size);
                    // Clipping the user group to the page rectangle hides any stroke outside the
                    // page.
                    _userDrawing.ClipGeometry = new RectangleGeometry(size);
                    _userDrawing.ClipGeometry.Freeze();

                    // Page content is drawn over the background and under the user image.
                    ImageWriter.DrawRecursive(this.ViewModel.CurrentPage, context, DrawContext.Default);

                    if (_userImage != null)
                    {
                        if (this.ViewModel.UserDrawingNowAllowed)
                        {
                            // The image is placed using presentation units, like the background.
                            Rect rect = GetPageInPoints(XGraphicsUnit.Presentation);
                            context.DrawImage(_userImage, rect);
                        }
                    }
                }
            }
        }

        private void DrawPageBackground(DrawingContext context, Rect page)
        {
            // A light gray copy shifted 3 units right and down forms a shadow behind the white,
            // gray-bordered page.
            context.PushTransform(new TranslateTransform(3.0, 3.0));
            context.DrawRectangle(Brushes.LightGray, null, page);
            context.Pop();
            context.DrawRectangle(Brushes.White, new Pen(Brushes.Gray, 1.0), page);
        }

        private void DrawToggle_Checked(object sender, RoutedEventArgs e)
        {
            // Strokes go into the user group, which is shown inside the viewer.
            _lassoSelector.Attach(this.ZoomViewer, _userDrawing, false);
        }

        private void DrawToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            _lassoSelector.Detach();
        }

        private void ClearImage_Click(object sender, RoutedEventArgs e)
        {
            _lassoSelector.ClearPaths();
            // SetPreview(null) only raises PreviewChanged and redraws when an image was set.
            SetPreview(null);
        }

        private void OnLassoInvalidated(object sender, EventArgs e)
        {
            ThreadPoolExtensions.RaiseEvent(PreviewChanged, this);
        }

        /// <summary>
        /// Gets the command that zooms into the page.
        /// </summary>
        public ICommand ZoomInCommand => _zoomInCommand;

        /// <summary>
        /// Gets the command that zooms out of the page.
        /// </summary>
        public ICommand ZoomOutCommand => _zoomOutCommand;

        private void ZoomIn()
        {
            if (this.ZoomViewer != null)
                this.ZoomViewer.ZoomIn();
        }

        private void ZoomOut()
        {
            if (this.ZoomViewer != null)
                this.ZoomViewer.ZoomOut();
        }

        private bool IsZoomInEnabled()
        {
            return this.ZoomViewer?.IsZoomInEnabled == true;
        }

        private bool IsZoomOutEnabled()
        {
            return this.ZoomViewer?.IsZoomOutEnabled == true;
        }

        private void ZoomViewer_IsZoomInEnabledChanged(object sender, EventArgs e)
        {
            _zoomInCommand.RaiseCanExecuteChanged();
        }

        private void ZoomViewer_IsZoomOutEnabledChanged(object sender, EventArgs e)
        {
            _zoomOutCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Renders the user image and the user drawing into a new bitmap.
        /// </summary>
        private BitmapSource UpdateUserImage()
        {
            // With no external image and no strokes there is nothing to render, so no bitmap is
            // made.
            if (_userImage == null && _lassoSelector.IsEmpty())
                return null;

            Rect imageBounds = GetPageInPoints(XGraphicsUnit.Presentation);
            DrawingVisual visual = new DrawingVisual();
            double opacity = _userDrawing.Opacity;
            // Strokes may be hidden at opacity 0; they are rendered at full opacity and the old
            // value is put back afterwards.
            _userDrawing.Opacity = 1.0;
            using (DrawingContext context = visual.RenderOpen())
            {
                if (_userImage != null)
                    context.DrawImage(_userImage, imageBounds);
                else
                    context.DrawRectangle(Brushes.Transparent, null, imageBounds);

                context.DrawDrawing(_userDrawing);
            }

            // 3.125 is 300 divided by 96, so pixel size matches the 300 dpi tag for bounds in
            // 1/96-inch units: a width of 96 gives 300 pixels.
            const double scale = 3.125;
            RenderTargetBitmap target = new RenderTargetBitmap((int)(imageBounds.Width * scale), (int)(imageBounds.Height * scale), 300.0, 300.0, PixelFormats.Pbgra32);
            target.Render(visual);
            _userDrawing.Opacity = opacity;
            // Freezing makes the bitmap read-only.
            target.Freeze();
            return target;
        }

        /// <summary>
        /// Gets the user drawing's output image.
        /// </summary>
        public BitmapSource GetPreview()
        {
            // Without a main page no preview is produced, matching the host rule in
            // OnDataContextChanged.
            if (!this.ViewModel.HasMainPage)
                return null;

            return UpdateUserImage();
        }

        /// <summary>
        /// Assigns a new *external* user drawing output image.
        /// </summary>
        public void SetPreview(BitmapSource image)
        {
            // Setting the same image again raises no event and skips the redraw.
            if (ReferenceEquals(image, _userImage))
                return;

            _userImage = image;
            ThreadPoolExtensions.RaiseEvent(PreviewChanged, this);
            UpdateSketchDrawingContent();
        }

        /// <summary>
        /// Raised when the preview image changes.
        /// </summary>
        private event EventHandler PreviewChanged;

        public void AddPreviewChangedHandler(EventHandler handler)
        {
            PreviewChanged += handler;
        }

        public void RemovePreviewChangedHandler(EventHandler handler)
        {
            PreviewChanged -= handler;
        }

        private Rect GetPageInPoints(XGraphicsUnit unit)
        {
            // The rectangle starts at the origin and takes the current page's size in the given
            // unit.
            XSize size = PageExtensions.GetDimensions(this.ViewModel.CurrentPage, unit);
            return new Rect(0, 0, size.Width, size.Height);
        }
    }
}

/*
 * Colors a score gauge window and positions its marker from a ScoreSummary held in the
 * DataContext. When the DataContext changes and when the window loads, the same refresh runs. It
 * picks a background and foreground brush by ResultIndex. It then places the Stack element on a
 * Canvas by interpolating the score between the centers of two tick rectangles. The brushes are
 * exposed as read-only dependency properties that only this class can set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Views
{
    [TypeReference(typeof(ScoreSummary))]
    public sealed partial class ScoreGaugeWindow : Window
    {
        public ScoreGaugeWindow()
        {
            InitializeComponent();
            // Loaded also triggers the refresh because Tick relies on ActualWidth and
            // TranslatePoint. Those only give real positions once layout has run, so a DataContext
            // set before loading would leave the marker misplaced.
            DataContextChanged += RaiseViewBackgroundAndForeground;
            Loaded += RaiseViewBackgroundAndForeground;
        }

        /// <summary>
        /// Registered read-only, so the private key is the only way to set the value; both brushes
        /// default to transparent.
        /// </summary>
        static readonly DependencyPropertyKey BackgroundProperyKey =
            DependencyProperty.RegisterReadOnly(nameof(ScoreBackground), typeof(Brush), typeof(ScoreGaugeWindow), new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty ScoreBackgroundProperty = BackgroundProperyKey.DependencyProperty;

        static readonly DependencyPropertyKey ForegroundProperyKey =
            DependencyProperty.RegisterReadOnly(nameof(ScoreForeground), typeof(Brush), typeof(ScoreGaugeWindow), new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty ScoreForegroundProperty = ForegroundProperyKey.DependencyProperty;

        public Brush ScoreBackground
        {
            get { return (Brush)GetValue(ScoreBackgroundProperty); }
            private set { SetValue(BackgroundProperyKey, value); }
        }

        public Brush ScoreForeground
        {
            get { return (Brush)GetValue(ScoreForegroundProperty); }
            private set { SetValue(ForegroundProperyKey, value); }
        }

        ScoreSummary GetSummary() { return DataContext as ScoreSummary; }

        void RaiseViewBackgroundAndForeground(object sender, DependencyPropertyChangedEventArgs _)
        {
            UpdateScoreBrushes();
            RaiseLeft();
        }

        void RaiseViewBackgroundAndForeground(object sender, RoutedEventArgs _)
        {
            UpdateScoreBrushes();
            RaiseLeft();
        }

        void UpdateScoreBrushes()
        {
            if (GetSummary() == null)
            {
                ScoreBackground = Brushes.Transparent;
                ScoreForeground = Brushes.Transparent;
            }
            else
            {
                // ResultIndex 0 to 3 picks a themed background; only index 2 uses the dark text
                // brush. Any other index falls back to transparent, and FindResource throws if a
                // key is missing.
                switch (GetSummary().ResultIndex)
                {
                    case 0:
                        ScoreBackground = (Brush)FindResource("ScoreAlert");
                        ScoreForeground = (Brush)FindResource("ScoreText");
                        break;
                    case 1:
                        ScoreBackground = (Brush)FindResource("ScoreWarning");
                        ScoreForeground = (Brush)FindResource("ScoreText");
                        break;
                    case 2:
                        ScoreBackground = (Brush)FindResource("ScoreOk");
                        ScoreForeground = (Brush)FindResource("ScoreTextDark");
                        break;
                    case 3:
                        ScoreBackground = (Brush)FindResource("ScoreFly");
                        ScoreForeground = (Brush)FindResource("ScoreText");
                        break;
                    default:
                        ScoreBackground = Brushes.Transparent;
                        ScoreForeground = Brushes.Transparent;
                        break;
                }
            }
        }

        void RaiseLeft()
        {
            double left;
            if (GetSummary() == null)
            {
                // With no summary the marker is pushed far to the left, away from the gauge.
                left = -10000;
            }
            else
            {
                int index = GetSummary().ResultIndex;
                // ScoreTicks must have an entry at index + 1. For example, with ticks 50 and 70, a
                // score of 60, and tick centers at 100 and 200, left = 100 + 100 * 10 / 20 = 150.
                var startTick = GetSummary().ScoreTicks[index];
                var tickDelta = GetSummary().ScoreTicks[index + 1] - startTick;

                // Tick rectangles in the same order as ResultIndex, so index + 1 is still in range
                // for index 3.
                var ticks = new[] { alert, warning, ok, fly, terrible };
                var left1 = Tick(ticks[index]);
                var leftDelta = Tick(ticks[index + 1]) - left1;
                left = left1 + leftDelta * (GetSummary().Score - startTick) / tickDelta;
            }
            Canvas.SetLeft(Stack, left);
        }

        double Tick(System.Windows.Shapes.Rectangle s)
        {
            // Horizontal center of the rectangle, in this window's coordinates.
            return s.TranslatePoint(new(0.5 * s.ActualWidth, 0), this).X;
        }

        void Close_Click(object __, RoutedEventArgs ___) { Close(); }
    }
}

/*
 * Hides the mouse cursor over a WPF element once the pointer has stayed still for a set delay, and
 * shows it again when the pointer moves. The attached properties Enabled and HideDelay control it.
 * Turning Enabled on creates an instance and stores it in a private attached property on the
 * element; turning it off disposes that instance and resets the cursor. Changing the delay while
 * enabled rebuilds the instance. Each instance records significant mouse movement from
 * PreviewMouseMove and runs a dispatcher timer that either hides the cursor or re-arms itself for
 * the remaining time.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Gallabex.Utilities.Wpf
{
    public class AutoHideCursor : IDisposable
    {
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached(
            "Enabled", typeof(bool), typeof(AutoHideCursor),
            new PropertyMetadata(false, EnabledChanged));

        public static readonly DependencyProperty HideDelayProperty = DependencyProperty.RegisterAttached(
            "HideDelay", typeof(TimeSpan), typeof(AutoHideCursor),
            new PropertyMetadata(TimeSpan.FromSeconds(5), HideDelayChanged));

        /// <summary>
        /// Holds the live instance per element so Disable can find and dispose it later.
        /// </summary>
        private static readonly DependencyProperty InstanceProperty = DependencyProperty.RegisterAttached(
            "Instance", typeof(AutoHideCursor), typeof(AutoHideCursor));

        /// <summary>
        /// Movement of this many device-independent units or less on both axes is treated as jitter
        /// and does not reset the timer.
        /// </summary>
        private static double MouseMoveThreshold = 3;

        private readonly FrameworkElement mHandler;
        private readonly TimeSpan mDelay;
        private readonly DispatcherTimer mTimer;

        /// <summary>
        /// Starting at double.MinValue makes the first mouse move always exceed the threshold and
        /// count as movement.
        /// </summary>
        private Point mLastMousePosition = new Point(double.MinValue, double.MinValue);
        /// <summary>
        /// With no movement yet, the first tick sees a huge idle time and hides the cursor straight
        /// away.
        /// </summary>
        private DateTime mLastMouseMove = DateTime.MinValue;

        private AutoHideCursor(FrameworkElement handler, TimeSpan delay)
        {
            mHandler = handler;
            mDelay = delay;
            mTimer = new DispatcherTimer(DispatcherPriority.Input, handler.Dispatcher);
            mTimer.Tick += delegate
            {
                mTimer.Stop();

                TimeSpan notMoving = DateTime.Now - mLastMouseMove;

                if (notMoving >= mDelay)
                {
                    // Hide cursor
                    mHandler.Cursor = Cursors.None;
                }
                else
                {
                    // The timer is re-armed only for the time still missing, e.g. a 5 s delay with
                    // the last move 2 s ago gives a 3 s interval.
                    mTimer.Interval = mDelay - notMoving;
                    mTimer.Start();
                }
            };
            handler.PreviewMouseMove += HandlePreviewMouseMove;
            // The timer starts only once the element is loaded; otherwise it waits for the Loaded
            // event.
            if (handler.IsLoaded)
            {
                StartTimerIfNecessary();
            }
            else
            {
                handler.Loaded += HandleLoaded;
            }
        }

        public static void SetEnabled(FrameworkElement element, bool enabled)
        {
            element.SetValue(EnabledProperty, enabled);
        }

        public static bool GetEnabled(FrameworkElement element)
        {
            bool value = (bool) element.GetValue(EnabledProperty);
            return value;
        }

        private static void EnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var handler = sender as FrameworkElement;
            if (handler != null)
            {
                if ((bool) e.NewValue)
                {
                    Enable(handler);
                }
                else
                {
                    Disable(handler);
                }
            }
        }

        public static void SetHideDelay(FrameworkElement element, TimeSpan value)
        {
            element.SetValue(HideDelayProperty, value);
        }

        public static TimeSpan GetHideDelay(FrameworkElement element)
        {
            TimeSpan value = (TimeSpan) element.GetValue(HideDelayProperty);
            return value;
        }

        private static void HideDelayChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var handler = sender as FrameworkElement;
            // The delay is read once at construction into a readonly field, so an enabled element
            // needs a new instance to pick up the new value.
            EnabledChanged(handler);
        }

        private static void Enable(FrameworkElement handler)
        {
            var delay = GetHideDelay(handler);
            var instance = new AutoHideCursor(handler, delay);
            handler.SetValue(InstanceProperty, instance);
        }

        private static void Disable(FrameworkElement handler)
        {
            // Dispose is implemented explicitly, so it is reached through the IDisposable cast.
            IDisposable instance = handler.GetValue(InstanceProperty) as IDisposable;
            if (instance != null)
            {
                instance.Dispose();
            }

            handler.SetValue(InstanceProperty, null);
        }

        private static void EnabledChanged(FrameworkElement handler)
        {
            if (handler != null && GetEnabled(handler))
            {
                Disable(handler);
                Enable(handler);
            }
        }

        private void StartTimerIfNecessary()
        {
            // If the timer is already running, its interval is left alone; the tick handler then
            // measures the idle time from mLastMouseMove.
            if (!mTimer.IsEnabled)
            {
                mTimer.Interval = mDelay;
                mTimer.Start();
            }
        }

        void IDisposable.Dispose()
        {
            mTimer.Stop();
            mHandler.PreviewMouseMove -= HandlePreviewMouseMove;
            mHandler.Loaded -= HandleLoaded;
            // Resets the cursor so that disabling never leaves the element with a hidden cursor.
            mHandler.Cursor = Cursors.Arrow;
        }

        private void HandlePreviewMouseMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(mHandler);

            if ((Math.Abs(position.X - mLastMousePosition.X) > MouseMoveThreshold) ||
                (Math.Abs(position.Y - mLastMousePosition.Y) > MouseMoveThreshold))
            {
                mLastMousePosition = position;
                mLastMouseMove = DateTime.Now;
                mHandler.Cursor = Cursors.Arrow;
                StartTimerIfNecessary();
            }
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            StartTimerIfNecessary();
        }
    }
}

/*
 * A user control that opens a context menu from each of its menu buttons and turns a toggle
 * button's checked and unchecked states into Expanded and Collapsed events. While the XAML loads,
 * Connect is called once for each connection id; it stores the buttons and menus and hooks every
 * menu button to one shared click handler. That handler finds the menu to open through the clicked
 * button's Tag. The event accessors change the delegate fields with compare-and-swap loops, and
 * the toggle handlers read those same fields when they raise the events.
 */
namespace App.Views
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;

    public sealed class ActionPanel : UserControl, IComponentConnector
    {
        /// <summary>
        /// Holds the Expanded handlers and stays null while none are attached; the Checked handler
        /// set in Connect case 8 reads it.
        /// </summary>
        private EventHandler expanded;
        private EventHandler collapsed;
        private Button firstMenuButton;
        private System.Windows.Controls.ContextMenu firstMenu;
        private Button secondMenuButton;
        private System.Windows.Controls.ContextMenu secondMenu;
        internal ToggleButton toggleButton;
        /// <summary>
        /// Set by InitializeComponent so the XAML loads at most once, and also set by Connect for
        /// any id it does not know.
        /// </summary>
        private bool contentLoaded;

        public event EventHandler Expanded
        {
            add
            {
                // Combines into a new delegate from a snapshot and publishes it only if the field
                // still holds that snapshot; if another thread changed it first, CompareExchange
                // returns the newer value and the loop retries from it, so concurrent adds lose no
                // handler.
                EventHandler current = this.expanded;
                while (true)
                {
                    EventHandler previous = current;
                    current = Interlocked.CompareExchange(ref this.expanded, (EventHandler) Delegate.Combine(previous, value), previous);
                    // Equal references mean the swap went through.
                    if (ReferenceEquals(current, previous))
                    {
                        return;
                    }
                }
            }
            remove
            {
                EventHandler current = this.expanded;
                while (true)
                {
                    EventHandler previous = current;
                    // Delegate.Remove returns the list unchanged when the handler is absent, so
                    // the loop then ends without a change; removing the last handler leaves the
                    // field null.
                    current = Interlocked.CompareExchange(ref this.expanded, (EventHandler) Delegate.Remove(previous, value), previous);
                    if (ReferenceEquals(current, previous))
                    {
                        return;
                    }
                }
            }
        }

        public event EventHandler Collapsed
        {
            add
            {
                EventHandler current = this.collapsed;
                while (true)
                {
                    EventHandler previous = current;
                    // Same compare-and-swap pattern as the Expanded accessors.
                    current = Interlocked.CompareExchange(ref this.collapsed, (EventHandler) Delegate.Combine(previous, value), previous);
                    if (ReferenceEquals(current, previous))
                    {
                        return;
                    }
                }
            }
            remove
            {
                EventHandler current = this.collapsed;
                while (true)
                {
                    EventHandler previous = current;
                    current = Interlocked.CompareExchange(ref this.collapsed, (EventHandler) Delegate.Remove(previous, value), previous);
                    if (ReferenceEquals(current, previous))
                    {
                        return;
                    }
                }
            }
        }

        public ActionPanel()
        {
            this.InitializeComponent();
        }

        private void OnMenuButtonClick(object sender, RoutedEventArgs e)
        {
            // Every button wired in Connect uses this handler, so its Tag must hold a ContextMenu;
            // any other Tag fails the cast on the next line.
            Button button = (Button) sender;
            System.Windows.Controls.ContextMenu menu = (System.Windows.Controls.ContextMenu) button.Tag;
            // A context menu opens in its own popup tree, so giving it the button's DataContext
            // lets the menu items bind to the same item as the button.
            menu.DataContext = button.DataContext;
            // Places the menu relative to the button that was clicked.
            menu.PlacementTarget = button;
            menu.IsOpen = true;
        }

        private void OnToggleUnchecked(object sender, RoutedEventArgs e)
        {
            ThreadPoolExtensions.RaiseEvent(this.collapsed, this);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (!this.contentLoaded)
            {
                this.contentLoaded = true;
                Uri resourceLocator = new Uri(StringTable.Resolve(0x729bf814), UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Ids 1 to 4 store the named buttons and menus; ids 5 to 7 only wire buttons to the
            // shared click handler and keep no field.
            switch (connectionId)
            {
                case 1:
                    this.firstMenuButton = (Button) target;
                    this.firstMenuButton.Click += new RoutedEventHandler(this.OnMenuButtonClick);
                    break;

                case 2:
                    this.firstMenu = (System.Windows.Controls.ContextMenu) target;
                    break;

                case 3:
                    this.secondMenuButton = (Button) target;
                    this.secondMenuButton.Click += new RoutedEventHandler(this.OnMenuButtonClick);
                    break;

                case 4:
                    this.secondMenu = (System.Windows.Controls.ContextMenu) target;
                    break;

                case 5:
                    ((Button) target).Click += new RoutedEventHandler(this.OnMenuButtonClick);
                    break;

                case 6:
                    ((Button) target).Click += new RoutedEventHandler(this.OnMenuButtonClick);
                    break;

                case 7:
                    ((Button) target).Click += new RoutedEventHandler(this.OnMenuButtonClick);
                    break;

                case 8:
                    this.toggleButton = (ToggleButton) target;
                    // The lambda reads the expanded field at the time of each Checked event, so
                    // handlers added after loading are still raised.
                    this.toggleButton.Checked += new RoutedEventHandler((sender, e) => ThreadPoolExtensions.RaiseEvent(this.expanded, this));
                    this.toggleButton.Unchecked += new RoutedEventHandler(this.OnToggleUnchecked);
                    break;

                default:
                    // Any id outside 1 to 8 marks the content as loaded.
                    this.contentLoaded = true;
                    break;
            }
        }
    }
}

namespace App.Views
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    public sealed class UpdateView : UserControl, IComponentConnector
    {
        private bool contentLoaded;
        private bool cancelOnClose = true;
        public UpdateView()
        {
            this.InitializeComponent();
        }

        private Gallabex.Utilities.Wpf.UpdateHandlerBase GetHandler() => 
            ((Gallabex.Utilities.Wpf.UpdateHandlerBase) base.DataContext);

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.Closing += (closingSender, closingArgs) => {
                    this.GetHandler().HideUI -= new EventHandler<EventArgs>(this.OnHideUI);
                    if (this.cancelOnClose && this.GetHandler().CancelCommand.CanExecute(null))
                    {
                        this.GetHandler().CancelCommand.Execute(null);
                    }
                };
            }
            if (this.GetHandler() != null)
            {
                this.GetHandler().HideUI += new EventHandler<EventArgs>(this.OnHideUI);
                this.GetHandler().OnUIReady();
            }
        }

        private void OnHideUI(object sender, EventArgs e)
        {
            this.cancelOnClose = false;
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.Close();
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.Resolve(0x729b4d61), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        internal Delegate CreateEventDelegate(Type delegateType, string handler)
        {
            Type type = delegateType;
            return Delegate.CreateDelegate(type, this, handler);
        }

        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                ((UpdateView) target).Loaded += new RoutedEventHandler(this.OnLoaded);
            }
            else
            {
                this.contentLoaded = true;
            }
        }
    }
}

namespace App.Views
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    internal sealed class DetailsView : UserControl, IComponentConnector
    {
        private RenderUserControl primaryEditor;
        private RenderUserControl secondaryEditor;
        private bool contentLoaded;

        public DetailsView()
        {
            this.InitializeComponent();
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (!this.contentLoaded)
            {
                this.contentLoaded = true;
                Uri resourceLocator = new Uri(StringTable.Resolve(0x729be484), UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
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
            switch (connectionId)
            {
                case 1:
                    ((DetailsView) target).DataContextChanged += (sender, e) => {
                        PageSlot pageSlot = e.NewValue as PageSlot;
                        if (pageSlot != null)
                        {
                            pageSlot.UpdateContent(PipelineExtensions.ApplyDefaults(PipelineExtensions.BuildPipeline(this.primaryEditor, true)), PipelineExtensions.ApplyDefaults(PipelineExtensions.BuildPipeline(this.secondaryEditor, true)));
                        }
                    };
                    break;

                case 2:
                    this.primaryEditor = (RenderUserControl) target;
                    break;

                case 3:
                    this.secondaryEditor = (RenderUserControl) target;
                    break;

                default:
                    this.contentLoaded = true;
                    break;
            }
        }
    }
}

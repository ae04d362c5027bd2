/*
 * When its data context becomes an ExerciseItem2, this control builds a pipeline over its
 * viewport, applies defaults and gives it to the item as an overlay. It also recomputes whether
 * view switching is allowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    internal sealed partial class ExerciseItemView : UserControl
    {
        /// <summary>
        /// A read-only dependency property: only this class holds the key, so bindings can read
        /// CanSwitchView but outside code cannot set it.
        /// </summary>
        static readonly DependencyPropertyKey CanSwitchViewPropertyKey = DependencyProperty.RegisterReadOnly(StringTable.Resolve(1922820832), typeof(bool), typeof(ExerciseItemView),
            new PropertyMetadata(false));
        public static readonly DependencyProperty CanSwitchViewProperty = CanSwitchViewPropertyKey.DependencyProperty;

        public
        ExerciseItemView()
        {
            this.InitializeComponent();
        }

        public Boolean CanSwitchView
        {
            get
            {
                return (Boolean)this.GetValue(ExerciseItemView.CanSwitchViewProperty);
            }

            private set
            {
                this.SetValue(ExerciseItemView.CanSwitchViewPropertyKey, value);
            }
        }

        void OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue as ExerciseItem2 != null)
                (e.NewValue as ExerciseItem2).ApplyOverlay(PipelineExtensions.ApplyDefaults(PipelineExtensions.BuildPipeline(this.viewport, true)));

            // True only when the new data context is an ExerciseItem2 that is also a FlipCardView.
            // Any other value, including null, gives false.
            this.CanSwitchView = (e.NewValue as ExerciseItem2) is FlipCardView;
        }
    }
}

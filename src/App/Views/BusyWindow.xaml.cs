/*
 * A busy indicator window whose message text and cancel visibility are dependency properties, so
 * markup can bind to them. The constructor seeds the text with a localized wait message.
 */
using System;
using System.Windows;

namespace App.Views
{
    public sealed partial class
    BusyWindow : Window
    {
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(StringTable.Resolve(1922800370), typeof(string), typeof(BusyWindow));
        /// <summary>
        /// Registered without metadata, so ShowCancel starts false until a caller sets it.
        /// </summary>
        public static readonly DependencyProperty ShowCancelProperty = DependencyProperty.Register(StringTable.Resolve(1922800356), typeof(bool), typeof(BusyWindow));

        public String Message
        {
            get
            {
                return (String)this.GetValue(BusyWindow.MessageProperty);
            }

            set
            {
                this.SetValue(BusyWindow.MessageProperty, value);
            }
        }

        public Boolean ShowCancel
        {
            get
            {
                return (Boolean)this.GetValue(BusyWindow.ShowCancelProperty);
            }

            set
            {
                this.SetValue(BusyWindow.ShowCancelProperty, value);
            }
        }

        public
        BusyWindow()
        {
            this.InitializeComponent();

            // Assigned after InitializeComponent, so this local value replaces any Message set in
            // markup. Callers can still overwrite it after construction.
            this.Message = Gallabex.Properties.Resources.PleaseWait;
        }
    }
}

using System;
using System.Windows;
using System.Windows.Input;

public static class KeyEventExtensions
{
    /// <summary>
    /// Raises a key-down event for the provided key on the element.
    /// </summary>
    public static void RaiseKeyDown(this UIElement m, Key key)
    {
        var sourceDevice = Keyboard.PrimaryDevice;
        var presentationSource = PresentationSource.FromVisual(m);

        var args = new KeyEventArgs(sourceDevice, presentationSource, Environment.TickCount, key);
        // RaiseEvent needs the routed event to be set. KeyDownEvent bubbles, and no PreviewKeyDown
        // is raised.
        args.RoutedEvent = Keyboard.KeyDownEvent;

        m.RaiseEvent(args);
    }
}

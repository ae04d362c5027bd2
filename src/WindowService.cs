using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Gallabex.Utilities.Wpf;

public sealed class WindowService : IShowWindowService
{
    [DllImport("user32.dll")]
    private static extern IntPtr GetActiveWindow();
    public bool? ShowModalFor(object dataContext, ModalResult windowType = ModalResult.Mdi)
    {
        return GetWindow(dataContext, windowType).ShowDialog();
    }

    public void ShowWindowFor(object dataContext, ModalResult windowType = ModalResult.Mdi)
    {
        GetWindow(dataContext, windowType).Show();
    }

    private Window GetWindow(object dataContext, ModalResult windowType)
    {
        // Only a context that resolves to a Window can be shown; anything else throws.
        if (!(ElementResolver.Resolve(dataContext) is Window window))
        {
            throw new InvalidOperationException("The provided dataContext is not for a Window Type window.  Context: " + dataContext?.ToString());
        }

        window.Owner = GetOwner(windowType);
        window.DataContext = dataContext;

        return window;
    }

    private Window GetOwner(ModalResult windowType) //NOTE: The Owner parent window hides and shows based on where it is parented by default.
    {
        if (windowType == ModalResult.MainWindow)
        {
            return Application.Current.MainWindow;
        }

        if (windowType == ModalResult.Mdi)
        {
            var nativeValueActive = GetActiveWindow();

            // Matches the native active window to one of this application's windows; when none
            // matches, the main window becomes the owner. With no active window (0), windows not
            // shown yet also have handle 0, so nothing is matched.
            var activeWindow = nativeValueActive == IntPtr.Zero
                ? null
                : Application.Current.Windows.OfType<Window>().SingleOrDefault(w => new WindowInteropHelper(w).Handle == nativeValueActive);

            return activeWindow == null ? Application.Current.MainWindow : activeWindow;
        }

        // Any other window type gets no owner.
        return null;
    }
}

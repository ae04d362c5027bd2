namespace Gallabex.Utilities.Wpf
{
    /// <summary>
    /// Opens the window whose view is registered for the given view model, with the view model as
    /// its DataContext.
    /// </summary>
    public interface IShowWindowService
    {
        bool? ShowModalFor(object dataContext, ModalResult windowType = ModalResult.Mdi);

        void ShowWindowFor(object dataContext, ModalResult windowType = ModalResult.Mdi);
    }
}

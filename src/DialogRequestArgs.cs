using System;

/// <summary>
/// Asks the view to show a dialog for the view model it carries.
/// </summary>
public sealed class DialogRequestArgs : EventArgs
{
    private readonly object viewModel;

    public DialogRequestArgs(object viewModel)
    {
        this.viewModel = viewModel;
    }

    public object GetViewModel()
    {
        return viewModel;
    }
}

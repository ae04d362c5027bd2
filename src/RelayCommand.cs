using System;
using System.Windows.Input;

/// <summary>
/// Command that runs a delegate. CanExecuteChanged is raised only by RaiseCanExecuteChanged.
/// </summary>
public sealed class RelayCommand : ICommand
{
    /// <summary>
    /// Does nothing and can never execute.
    /// </summary>
    public static readonly RelayCommand Empty = new RelayCommand(() => { }, () => false);

    private readonly Action<object> execute;
    private readonly Func<object, bool> canExecute;

    /// <param name="canExecute">Null means the command can always execute.</param>
    public RelayCommand(Action execute, Func<bool> canExecute)
    {
        this.execute = parameter => execute();
        if (canExecute != null)
        {
            this.canExecute = parameter => canExecute();
        }
    }

    /// <param name="canExecute">Null means the command can always execute.</param>
    public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
    {
        this.execute = execute;
        this.canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter)
    {
        return canExecute == null || canExecute(parameter);
    }

    public void Execute(object parameter)
    {
        execute(parameter);
    }

    public void RaiseCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}

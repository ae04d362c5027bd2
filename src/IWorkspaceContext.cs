/// <summary>
/// Gives access to a service provider and to a close command for the workspace.
/// </summary>
public interface IWorkspaceContext
{
    System.IServiceProvider GetServices();
    System.Windows.Input.ICommand GetCloseCommand();
}

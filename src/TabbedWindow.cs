/*
 * View model for a window that shows a collection of ControlHost tabs and keeps its placement and
 * selected tab in a RegistrySettingsStore. Each placement property reads the store on every get
 * and writes it on every set, raising PropertyChanged only when SaveValue returns true. Close
 * marks the window closed, which raises a change notification, and then disposes every tab. The
 * close command itself comes from the host.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;

public class TabbedWindow : ObservableObject
{
    protected readonly IWorkspaceContext Host;

    /// <summary>
    /// Resolved from the host's services at construction.
    /// </summary>
    protected readonly Dispatcher dispatcher;

    private bool isClosed;

    /// <summary>
    /// Backs the placement and selected-tab properties. No values are cached in fields.
    /// </summary>
    protected readonly RegistrySettingsStore layoutStore = new RegistrySettingsStore(StringTable.Resolve(1922800901), true);

    protected readonly ObservableCollection<ControlHost> tabs = new ObservableCollection<ControlHost>();

    public TabbedWindow(IWorkspaceContext host, params ControlHost[] initialTabs)
    {
        this.Host = host;
        this.dispatcher = ServiceProviderExtensions.ResolveService<Dispatcher>(host.GetServices());
        // A null params array is accepted and leaves the collection empty.
        if (initialTabs != null)
        {
            foreach (ControlHost tab in initialTabs)
            {
                this.tabs.Add(tab);
            }
        }
    }

    public bool IsClosed
    {
        get
        {
            return this.isClosed;
        }

        private set
        {
            this.SetProperty(value, ref this.isClosed, StringTable.Resolve(1922800993));
        }
    }

    public virtual void Close()
    {
        // Set before disposal, so listeners see the closed state while the tabs still exist.
        this.IsClosed = true;
        foreach (ControlHost tab in this.tabs)
        {
            tab.Dispose();
        }
    }

    public ICommand CloseCommand
    {
        get
        {
            return this.Host.GetCloseCommand();
        }
    }

    public ObservableCollection<ControlHost> Tabs
    {
        get
        {
            return this.tabs;
        }
    }

    public double WindowLeft
    {
        get
        {
            // Reads the stored left edge, passing 10 as the default. The other placement
            // properties follow the same pattern with 60, 400, 440 and tab index 0.
            return this.layoutStore.LoadValue(10d, StringTable.Resolve(1922800978));
        }

        set
        {
            // Notification depends on SaveValue's result, so a bound view hears only of writes the
            // store reports.
            if (this.layoutStore.SaveValue(value, StringTable.Resolve(1922800978)))
            {
                this.OnPropertyChanged(StringTable.Resolve(1922800978));
            }
        }
    }

    public double WindowTop
    {
        get
        {
            return this.layoutStore.LoadValue(60d, StringTable.Resolve(1922800961));
        }

        set
        {
            if (this.layoutStore.SaveValue(value, StringTable.Resolve(1922800961)))
            {
                this.OnPropertyChanged(StringTable.Resolve(1922800961));
            }
        }
    }

    public double WindowWidth
    {
        get
        {
            return this.layoutStore.LoadValue(400d, StringTable.Resolve(1922801073));
        }

        set
        {
            if (this.layoutStore.SaveValue(value, StringTable.Resolve(1922801073)))
            {
                this.OnPropertyChanged(StringTable.Resolve(1922801073));
            }
        }
    }

    public double WindowHeight
    {
        get
        {
            return this.layoutStore.LoadValue(440d, StringTable.Resolve(1922801055));
        }

        set
        {
            if (this.layoutStore.SaveValue(value, StringTable.Resolve(1922801055)))
            {
                this.OnPropertyChanged(StringTable.Resolve(1922801055));
            }
        }
    }

    public int SelectedTabIndex
    {
        get
        {
            return this.layoutStore.LoadValue(0, StringTable.Resolve(1922801036));
        }

        set
        {
            if (this.layoutStore.SaveValue(value, StringTable.Resolve(1922801036)))
            {
                this.OnPropertyChanged(StringTable.Resolve(1922801036));
            }
        }
    }
}

using System.ComponentModel;

public class ObservableObject : INotifyPropertyChanged
{
    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Methods

    protected virtual void OnPropertyChanged(string change)
    {
        ThreadPoolExtensions.RaiseEvent(this.PropertyChanged, this, change);
    }

    /// <summary>
    /// object.Equals is used so that null and boxed values compare correctly. The field is assigned
    /// before the event is raised, so handlers read the new value. Returns false, and raises no
    /// event, when the value is unchanged.
    /// </summary>
    protected bool SetProperty<TObject>(TObject value, ref TObject fieldReference, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) { if (object.Equals(fieldReference, value)) { return false; } fieldReference = value; this.OnPropertyChanged(propertyName); return true; }
    #endregion
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Gallabex.Visualization.Scene3D;
using Properties = Gallabex.BaseDataTypes.Properties;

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

/*
 * Wraps a PostureViewScene for data binding. Most properties read and write the scene directly and
 * raise a change notification only when the value actually changes. Commands route UI actions into
 * those same setters or into scene methods. The presenter creates the scene and disposes it.
 * SetSource stores the session that SetCamera needs for directional views, while SetRecord loads
 * or resets the scene without touching that session.
 */
using System;
using System.Windows.Input;
using Gallabex.Visualization;

internal sealed class ScenePresenter:
    ObservableObject,
    IDisposable
{
    readonly PostureViewScene scene;
    /// <summary>
    /// Set only by SetSource and read by SetCamera; while it is null, every view request falls back
    /// to the default look-at camera.
    /// </summary>
    ExerciseRecord session;
    
    /// <summary>
    /// The only display flag kept here rather than in the scene, so changing it has no effect on
    /// rendering by itself.
    /// </summary>
    bool backgroundEnabled;

    readonly RelayCommand setViewCommand;
    readonly RelayCommand zoomInCommand;
    readonly RelayCommand zoomOutCommand;
    readonly RelayCommand toggleSkeletonCommand;
    readonly RelayCommand toggleBoxManCommand;
    readonly RelayCommand toggleTrackingPointsCommand;
    readonly RelayCommand setTrackingPointsDisplayModeCommand;
    readonly RelayCommand toggleBodyPointsCommand;


    /// <summary>
    /// The scene must be initialized before the commands are built, because the zoom commands bind
    /// directly to its methods. The display mode is set on the scene itself, so no change
    /// notification is raised for it.
    /// </summary>
    public ScenePresenter(SceneInputState a)
    {
        scene = new();
        scene.Initialize(a);

        scene.TrackingPointsDisplayMode = Gallabex.Visualization.TrackingPointsDisplayMode.BeforeTrajectory;
        

        setViewCommand = new(ExecuteSetView, null);
        zoomInCommand = new(scene.EnableCameraControls, null);
        zoomOutCommand = new(scene.DisableCameraControls, null);
        // Goes through the property rather than the scene so that bound views receive the change
        // notification.
        toggleSkeletonCommand = new(() => { SkeletonVisible = !SkeletonVisible; }, null);
        toggleBoxManCommand = new(ToggleBoxMan, null);
        toggleTrackingPointsCommand = new(CycleTrackingPointsDisplayMode, null);
        setTrackingPointsDisplayModeCommand = new(ExecuteSetTrackingPointsDisplayMode, null);
        toggleBodyPointsCommand = new(ToggleBodyPoints, null);
    }


    /// <summary>
    /// The scene was created by this presenter, so disposing the presenter is what releases it.
    /// </summary>
    public void Dispose()
    {
        scene.Dispose();
    }


    /// <summary>
    /// Changes made through this instance bypass the presenter's setters and raise no notifications
    /// here.
    /// </summary>
    public PostureViewScene Scene => scene;


    public void ApplyFrame(VisualizationStyleSettings a)
    {
        scene.ApplySettings(a);
    }


    public PlaneEquation Floor => scene.Floor;

    public bool SkeletonVisible
    {
        get => scene.SkeletonVisible;
        set
        {
            // Returning early on an unchanged value keeps repeated sets from raising
            // notifications; the other scene-backed setters follow the same pattern.
            if (value == scene.SkeletonVisible)
                return;

            scene.SkeletonVisible = value;
            OnPropertyChanged(StringTable.Resolve(1922823815));
        }
    }


    public bool BoxManVisible
    {
        get => scene.BoxManVisible;
        set
        {
            if (value == scene.BoxManVisible)
                return;

            scene.BoxManVisible = value;
            OnPropertyChanged(StringTable.Resolve(1922817387));
        }
    }


    public TrackingPointsDisplayMode TrackingPointsDisplayMode
    {
        get => scene.TrackingPointsDisplayMode;
        set
        {
            if (value == scene.TrackingPointsDisplayMode)
                return;

            scene.TrackingPointsDisplayMode = value;
            OnPropertyChanged(StringTable.Resolve(1922817367));
        }
    }

    public bool TechnicalTrackingPointsVisible
    {
        get => scene.TechnicalTrackingPointsVisible;
        set
        {
            if (value == scene.TechnicalTrackingPointsVisible)
                return;

            scene.TechnicalTrackingPointsVisible = value;
            OnPropertyChanged(StringTable.Resolve(1922817463));
        }
    }

    public bool BodyPointsVisible
    {
        get => scene.BodyPointsVisible;
        set
        {
            if (scene.BodyPointsVisible == value)
                return;

            scene.BodyPointsVisible = value;
            OnPropertyChanged(StringTable.Resolve(1922817426));
        }
    }


    public bool FeetDirectionsVisible
    {
        get => scene.FeetDirectionsVisible;
        set
        {
            if (scene.FeetDirectionsVisible == value)
                return;
            
            scene.FeetDirectionsVisible = value;
            OnPropertyChanged(StringTable.Resolve(1922817530));
        }
    }


    public bool BodyVisible
    {
        get => scene.BodyVisible;
        set
        {
            if (value == scene.BodyVisible)
                return;

            scene.BodyVisible = value;
            OnPropertyChanged(StringTable.Resolve(1922817502));
            // Uses the same key as the BodyPointsVisible setter, so listeners of that property
            // re-read it when body visibility changes.
            OnPropertyChanged(StringTable.Resolve(1922817426));
        }
    }


    public bool PlumblineVisible
    {
        get => scene.PlumblineVisible;
        set
        {
            if (value == scene.PlumblineVisible)
                return;

            scene.PlumblineVisible = value;
            OnPropertyChanged(StringTable.Resolve(1922817484));
        }
    }


    public double BackWallDistanceFromBody
    {
        get => scene.BackWallDistanceFromBody;
        set
        {
            if (value == scene.BackWallDistanceFromBody)
                return;

            scene.BackWallDistanceFromBody = value;
            OnPropertyChanged(StringTable.Resolve(1922817077));
        }
    }


    public bool BackgroundVisible
    {
        get => scene.BackgroundVisible;
        set
        {
            if (value == scene.BackgroundVisible)
                return;

            scene.BackgroundVisible = value;
            OnPropertyChanged(StringTable.Resolve(1922817046));
        }
    }


    public bool BackgroundEnabled
    {
        get => backgroundEnabled;
        set
        {
            // SetProperty from the base class does the compare and notify; the value is stored
            // only in this field.
            SetProperty(value, ref backgroundEnabled, StringTable.Resolve(1922817150));
        }
    }


    public bool AlignToFloorPlane
    {
        get => scene.AlignToFloorPlane;
        set
        {
            if (value == scene.AlignToFloorPlane)
                return;

            scene.AlignToFloorPlane = value;
            OnPropertyChanged(StringTable.Resolve(1922823839));
        }
    }


    public bool Mirror
    {
        get => scene.Mirror;
        // Passes straight through with no equality check or notification, so bindings are not told
        // when Mirror changes.
        set => scene.Mirror = value;
    }

    public System.Windows.Input.ICommand SetViewCommand => setViewCommand;

    public System.Windows.Input.ICommand ZoomInCommand => zoomInCommand;

    public System.Windows.Input.ICommand ZoomOutCommand => zoomOutCommand;

    public System.Windows.Input.ICommand ToggleSkeletonCommand => toggleSkeletonCommand;

    public System.Windows.Input.ICommand ToggleBoxManCommand => toggleBoxManCommand;

    public System.Windows.Input.ICommand ToggleTrackingPointsCommand => toggleTrackingPointsCommand;

    public System.Windows.Input.ICommand SetTrackingPointsDisplayModeCommand => setTrackingPointsDisplayModeCommand;

    public System.Windows.Input.ICommand ToggleBodyPointsCommand => toggleBodyPointsCommand;
    

    void ExecuteSetView(object a)
    {
        // A non-string or null parameter is ignored without any camera change.
        if (a is string s)
        {
            SetCamera(s);
        }
    }


    /// <summary>
    /// A null record resets the scene instead of loading; the stored session is left as it is.
    /// </summary>
    public void SetRecord(Gallabex.CapturedData.Record? a)
    {
        if (a != null)
        {
            scene.LoadRecord(a);
        }
        else
        {
            scene.ResetScene();
        }
    }


    public void SetSource(ExerciseRecord a)
    {
        // The session is stored before the null check, so passing null also clears it and later
        // view requests use the default camera.
        session = a;
        if (a != null)
        {
            scene.LoadSession(a);
        }
        else
        {
            scene.SetCameraLookAt();
        }
    }


    void SetCamera(string a)
    {
        // The name is compared with five resolved strings. If nothing matches, or the session or
        // name is null, offset stays null and the default look-at is used. For example, an unknown
        // name with a loaded session still resets the camera.
        WeightedOffset offset = null;

        if (session != null && a != null)
        {
            if (a == StringTable.Resolve(1922817126))
                offset = WeightedOffset.NegX;
            else if (a == StringTable.Resolve(1922817109))
                offset = WeightedOffset.PosY;
            else if (a == StringTable.Resolve(1922817093))
                offset = WeightedOffset.NegY;
            else if (a == StringTable.Resolve(1922817206))
                offset = WeightedOffset.NegXPosZ;
            else if (a == StringTable.Resolve(1922824812))
                offset = WeightedOffset.NegXNegZ;
        }

        if (offset == null)
        {
            scene.SetCameraLookAt();
        }
        else
        {
            offset.ApplyDirectionalOffset(scene, session);
        }
    }


    

    void ToggleBoxMan()
    {
        BoxManVisible = !BoxManVisible;
    }


    void CycleTrackingPointsDisplayMode()
    {
        TrackingPointsDisplayMode[] modes = (TrackingPointsDisplayMode[])Enum.GetValues(typeof(TrackingPointsDisplayMode));
        // If the current mode is not in the array, IndexOf gives -1 and (-1+1)%n selects the first
        // mode.
        int current = Array.IndexOf(modes, TrackingPointsDisplayMode);
        // Wraps around. With four modes, index 3 gives (3+1)%4 = 0.
        current = (current + 1) % modes.Length;

        // Assigning through the property raises the change notification; the scene's value is not
        // set directly here.
        TrackingPointsDisplayMode = modes[current];
    }


    void SetTrackingPointsDisplayMode(TrackingPointsDisplayMode mode)
    {
        TrackingPointsDisplayMode = mode;
    }


    void ToggleBodyPoints()
    {
        BodyPointsVisible = !BodyPointsVisible;
    }


    void ExecuteSetTrackingPointsDisplayMode(object? parameter)
    {
        // Unboxing needs a boxed TrackingPointsDisplayMode. A null parameter throws
        // NullReferenceException, and a value of another type throws InvalidCastException.
        SetTrackingPointsDisplayMode((TrackingPointsDisplayMode)parameter!);
    }
}

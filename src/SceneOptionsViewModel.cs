/// <summary>
/// Builds a panel of checkbox and text controls for the player's scene. Some checkboxes toggle
/// scene overlays, one toggles the floor fallback setting, one a persisted setting and two flags on
/// CaptureProcessor. Checkboxes added through AddRefreshable are re-read whenever the scene raises
/// PropertyChanged, so changes made elsewhere show up in them. The others are only added to
/// Controls. Two multiline text blocks show exercise details, rebuilt in OnRefresh, and buffer
/// timing, rebuilt in OnUpdate. Both are filled once at construction.
/// </summary>
internal sealed class SceneOptionsViewModel : PlayerBinding
{
    private readonly ControlHost.MultilineTextControl exerciseInfoText = new ControlHost.MultilineTextControl(StringTable.Resolve(1922824739));

    private readonly ControlHost.MultilineTextControl sessionInfoText = new ControlHost.MultilineTextControl(StringTable.Resolve(1922824710));

    /// <summary>
    /// Holds the subset of Controls that must re-read their value when the scene changes.
    /// </summary>
    private System.Collections.Generic.List<ControlHost.IRefreshable> refreshables = new System.Collections.Generic.List<ControlHost.IRefreshable>();

    public SceneOptionsViewModel(IScanSession session) : base(StringTable.Resolve(1922818358), session)
    {
        AddRefreshable(new ControlHost.BoolCheckControl(StringTable.Resolve(1922826021), () => Scene.SkeletonVisible, delegate (bool value) { Scene.SkeletonVisible = value; }));
        AddRefreshable(new ControlHost.BoolCheckControl(StringTable.Resolve(1922826084), () => Scene.BoxManVisible, delegate (bool value) { Scene.BoxManVisible = value; }));
        AddRefreshable(new ControlHost.BoolCheckControl(StringTable.Resolve(1922826153), () => Scene.BodyPointsVisible, delegate (bool value) { Scene.BodyPointsVisible = value; }));
        AddRefreshable(new ControlHost.BoolCheckControl(StringTable.Resolve(1922826216), () => Scene.FeetDirectionsVisible, delegate (bool value) { Scene.FeetDirectionsVisible = value; }));
        // The box is checked when the fallback is not disabled, so both the getter and the setter
        // invert the stored flag.
        Controls.Add(new ControlHost.BoolCheckControl(StringTable.Resolve(1922826187), () => !Gallabex.PostureAssessment.FloorExtensions.GetFallbackDisabled(), (bool value) => Gallabex.PostureAssessment.FloorExtensions.SetFallbackDisabled(!value)));
        // Reads the stored value with false as the default, so the box starts unchecked until a
        // value has been saved under this key.
        AddRefreshable(new ControlHost.BoolCheckControl(StringTable.Resolve(1922825772), () => AppServices.SettingsStore.LoadValue(false, StringTable.Resolve(1922823336)), delegate (bool value) { AppServices.SettingsStore.SaveValue(value, StringTable.Resolve(1922823336)); }));
        Controls.Add(new ControlHost.BoolCheckControl(StringTable.Resolve(1922825743), () => CaptureProcessor.IsFirstFlagSet(), (bool value) => CaptureProcessor.SetFirstFlag(value)));
        Controls.Add(new ControlHost.BoolCheckControl(StringTable.Resolve(1922825825), () => CaptureProcessor.IsSecondFlagSet(), (bool value) => CaptureProcessor.SetSecondFlag(value)));
        Controls.Add(exerciseInfoText);
        Controls.Add(sessionInfoText);
        Scene.PropertyChanged += OnScenePropertyChanged;
        UpdateExerciseInfo();
        UpdateSessionInfo();
    }
    /// <summary>
    /// The constraint requires a control that is both displayable and refreshable, so one call can
    /// add it to Controls and to refreshables.
    /// </summary>
    private void AddRefreshable<T>(T control) where T : ControlHost.ControlBase, ControlHost.IRefreshable
    {
        Controls.Add(control);
        refreshables.Add(control);
    }
    public override void Dispose()
    {
        // Detaches from the scene before base disposal so the scene no longer calls Refresh on
        // these controls after the panel is gone.
        Scene.PropertyChanged -= OnScenePropertyChanged;
        base.Dispose();
    }
    private void OnScenePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        foreach (ControlHost.IRefreshable current in refreshables)
        {
            current.Refresh();
        }
    }
    private void UpdateExerciseInfo()
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        ExerciseRecord exercise = player.GetSettings();
        if (exercise != null)
        {
            // The exercise id is formatted twice: once as its own value and once cast to int.
            stringBuilder.AppendFormat(StringTable.Resolve(1922825798), exercise.GetExerciseId(), (int)exercise.GetExerciseId());
            stringBuilder.AppendFormat(StringTable.Resolve(1922825903), exercise.Weight);
            // ComputeRate can yield null, in which case a fixed resolved string is shown in its
            // place.
            stringBuilder.AppendFormat(StringTable.Resolve(1922825863), exercise.ComputeRate()?.ToString() ?? StringTable.Resolve(1922825953));
            stringBuilder.AppendFormat(StringTable.Resolve(1922825943), exercise.GetSetCount());
            stringBuilder.AppendFormat(StringTable.Resolve(1922810174), exercise.GetExerciseMode());
        }
        // With no exercise the text is set to an empty string rather than left showing the
        // previous exercise.
        exerciseInfoText.Text = stringBuilder.ToString();
    }
    private void UpdateSessionInfo()
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        TrackingSession primary = player.GetPrimaryBuffer();
        if (primary != null)
        {
            stringBuilder.AppendFormat(StringTable.Resolve(1922810147), player.GetPageCount());
            stringBuilder.AppendFormat(StringTable.Resolve(1922810122), primary.GetElapsed());
            stringBuilder.AppendFormat(StringTable.Resolve(1922810225), primary.HasPendingUpdates());
            TrackingSession secondary = player.GetSecondaryBuffer();
            if (secondary != null)
            {
                // Offset of the primary buffer behind the secondary: a primary at 5 s and a
                // secondary at 3 s give 2 s. The offset is only written when a secondary buffer
                // exists.
                stringBuilder.AppendFormat(StringTable.Resolve(1922810201), primary.GetElapsed() - secondary.GetElapsed());
            }
            TrackingSession overlay = player.GetOverlayBuffer();
            if (overlay != null)
            {
                // Here the primary time is subtracted from the overlay time, so an overlay that is
                // ahead of the primary gives a positive value.
                stringBuilder.AppendFormat(StringTable.Resolve(1922810287), overlay.GetElapsed() - primary.GetElapsed());
            }
        }
        sessionInfoText.Text = stringBuilder.ToString();
    }
    protected override void OnRefresh()
    {
        UpdateExerciseInfo();
    }
    protected override void OnUpdate()
    {
        UpdateSessionInfo();
    }
}

using System;
using System.ComponentModel;
using System.Windows.Input;

/// <summary>
/// View model that mirrors an ExplanationPlayer's playing flag, remaining time and progress as
/// bindable properties. It also offers a single command that toggles playback. The constructor
/// subscribes to the player's change notifications and copies the initial values. Each later
/// notification refreshes only the affected properties, and Dispose unsubscribes and stops
/// playback.
/// </summary>
internal sealed class PlaybackViewModel : ObservableObject, IDisposable
{
    private readonly ExplanationPlayer context;
    private readonly ICommand togglePlayingCommand;
    private bool isPlaying;
    private TimeSpan remainingTime;
    private double playbackProgress;

    public PlaybackViewModel(ExplanationPlayer context)
    {
        this.context = context;
        // The subscription keeps this view model reachable from the player until Dispose removes
        // it.
        context.PropertyChanged += OnContextPropertyChanged;
        UpdateIsPlaying();
        UpdateRemainingTime();
        UpdateProgress();
        togglePlayingCommand = new RelayCommand(TogglePlaying, null);
    }

    public void Dispose()
    {
        context.PropertyChanged -= OnContextPropertyChanged;
        // Disposing also stops playback, so closing the view does not leave the explanation
        // playing.
        context.Stop();
    }

    public ICommand TogglePlayingCommand
    {
        get { return togglePlayingCommand; }
    }

    public bool IsPlaying
    {
        get { return isPlaying; }
        private set { SetProperty(value, ref isPlaying, StringTable.Resolve(1922819150)); }
    }

    public TimeSpan RemainingTime
    {
        get { return remainingTime; }
        private set { SetProperty(value, ref remainingTime, StringTable.Resolve(1922819262)); }
    }

    public double PlaybackProgress
    {
        get { return playbackProgress; }
        private set { SetProperty(value, ref playbackProgress, StringTable.Resolve(1922819242)); }
    }

    private void TogglePlaying()
    {
        // Reads the player's own flag instead of the mirrored IsPlaying, so a notification that
        // has not arrived yet cannot make the toggle pick the wrong action.
        if (context.IsPlaying)
        {
            context.Stop();
            return;
        }
        context.Play();
    }

    private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        string propertyName = e.PropertyName;
        if (propertyName == StringTable.Resolve(1922819150))
        {
            UpdateIsPlaying();
        }
        else if (propertyName == StringTable.Resolve(1922819219))
        {
            UpdateProgress();
        }
        else if (propertyName == StringTable.Resolve(1922819262))
        {
            // A remaining-time change also changes progress, so both are refreshed; the other
            // branch refreshes only progress.
            UpdateRemainingTime();
            UpdateProgress();
        }
    }

    private void UpdateIsPlaying()
    {
        IsPlaying = context.IsPlaying;
    }

    private void UpdateProgress()
    {
        double duration = context.Duration.TotalSeconds;
        double remaining = context.RemainingTime.TotalSeconds;
        // Progress is the elapsed fraction. For example, 10 s total with 4 s remaining gives 0.6.
        // A zero or negative duration yields 0 instead of dividing by zero.
        PlaybackProgress = duration > 0d ? (duration - remaining) / duration : 0d;
    }

    private void UpdateRemainingTime()
    {
        // Rounds up to whole seconds, so 2.3 s remaining shows as 3 s and the display reads 0 only
        // when nothing is left.
        double seconds = Math.Ceiling(context.RemainingTime.TotalSeconds);
        RemainingTime = TimeSpan.FromSeconds(seconds);
    }
}

/// <summary>
/// Steps through an exercise's recorded sets as numbered frames, either by hand or by timed
/// playback. CurrentFrameNumber runs from 1 to FrameCount, and UpdateCurrentFrame turns it into a
/// time offset, a built posture snapshot and a ChartItemInfo, then passes these to the scene and to
/// frameChanged subscribers. Playback is a PeriodicTicker created in StartPlayback and torn down in
/// Pause, and ticker is non-null exactly while IsPlaying is true. Changing the rate or the frame
/// while playing pauses and then restarts the ticker in the same direction. Instance is an inert
/// controller with no exercise and commands set to RelayCommand.Empty.
/// </summary>
internal sealed class PlaybackController : ObservableObject, System.IDisposable
{
    /// <summary>
    /// Kept in ascending order because both rate steppers use Array.BinarySearch on it; the first
    /// and last entries bound CanDecreasePlaybackRate and CanIncreasePlaybackRate.
    /// </summary>
    private static readonly decimal[] PlaybackRates = new decimal[] { (decimal)0.1, (decimal)0.2, (decimal)0.5, decimal.One, (decimal)2, (decimal)5, (decimal)10 };

    private PeriodicTicker ticker;

    private bool isPlaying;

    private decimal playbackRate = decimal.One;

    private readonly RelayCommand playForwardCommand;

    private readonly RelayCommand playBackwardCommand;

    private readonly RelayCommand pauseCommand;

    private readonly RelayCommand increasePlaybackRateCommand;

    private readonly RelayCommand decreasePlaybackRateCommand;

    private readonly ExerciseRecord exercise;

    private readonly PostureViewScene scene;

    private readonly System.Windows.Threading.Dispatcher dispatcher;

    private readonly PostureFrameSequence frameSequence;

    private readonly int frameCount;

    private readonly System.TimeSpan duration;

    private int currentFrameNumber;

    /// <summary>
    /// Only gains handlers when an exercise is present, and is raised at the end of every
    /// UpdateCurrentFrame.
    /// </summary>
    private System.EventHandler frameChanged;

    private System.TimeSpan currentFrameTime;

    private ChartItemInfo currentFrameData;

    private readonly RelayCommand nextFrameCommand;

    private readonly RelayCommand previousFrameCommand;

    private readonly RelayCommand firstFrameCommand;

    private readonly RelayCommand lastFrameCommand;
    public PlaybackController(ExerciseRecord exercise, PostureViewScene scene, System.Windows.Threading.Dispatcher dispatcher, PostureFrameSequence frameSequence)
    {
        this.exercise = exercise;
        this.scene = scene;
        this.dispatcher = dispatcher;
        this.frameSequence = frameSequence;
        frameCount = exercise.GetSetCount();
        // Span from the first set's elapsed time to the last set's: sets at 2 s and 12 s give a
        // Duration of 10 s. With no sets it is TimeSpan.Zero.
        duration = (FrameCount > 0) ? System.Linq.Enumerable.Last<TrackingSession>(exercise.GetSets()).GetElapsed() - System.Linq.Enumerable.First<TrackingSession>(exercise.GetSets()).GetElapsed() : System.TimeSpan.Zero;
        currentFrameNumber = 1;
        nextFrameCommand = new RelayCommand(GoToNextFrame, CanGoToNextFrame);
        previousFrameCommand = new RelayCommand(GoToPreviousFrame, CanGoToPreviousFrame);
        firstFrameCommand = new RelayCommand(GoToFirstFrame, null);
        // Stops playback before the jump, so the setter sees direction 0 and leaves the controller
        // paused on the final frame.
        lastFrameCommand = new RelayCommand(delegate ()
            {
                Pause();
                CurrentFrameNumber = FrameCount;
            }, null);
        playForwardCommand = new RelayCommand(PlayForward, null);
        playBackwardCommand = new RelayCommand(PlayBackward, null);
        pauseCommand = new RelayCommand(Pause, null);
        increasePlaybackRateCommand = new RelayCommand(IncreasePlaybackRate, CanIncreasePlaybackRate);
        decreasePlaybackRateCommand = new RelayCommand(delegate
            {
                if (CanDecreasePlaybackRate())
                {
                    // A rate that is not in the table maps to the next lower entry. For example,
                    // 0.3 is not found and its insertion index is 2, so the index becomes 1 and
                    // the rate becomes 0.2. An exact match of 1 at index 3 gives 0.5.
                    int num = System.Array.BinarySearch<decimal>(PlaybackRates, PlaybackRate);
                    if (num < 0)
                    {
                        num = ~num;
                    }
                    num = System.Math.Max(1, System.Math.Min(PlaybackRates.Length, num));
                    PlaybackRate = PlaybackRates[num - 1];
                }
            }, CanDecreasePlaybackRate);
        UpdateCurrentFrame();
    }
    /// <summary>
    /// Builds the inert Instance, with no exercise, scene or ticker, zero frames and frame number
    /// 0. Its commands do nothing, and AddFrameChangedHandler ignores handlers because exercise is
    /// null.
    /// </summary>
    private PlaybackController()
    {
        frameCount = 0;
        duration = System.TimeSpan.Zero;
        currentFrameNumber = 0;
        currentFrameTime = System.TimeSpan.Zero;
        currentFrameData = null;
        nextFrameCommand = RelayCommand.Empty;
        previousFrameCommand = RelayCommand.Empty;
        firstFrameCommand = RelayCommand.Empty;
        lastFrameCommand = RelayCommand.Empty;
        playForwardCommand = RelayCommand.Empty;
        playBackwardCommand = RelayCommand.Empty;
        pauseCommand = RelayCommand.Empty;
        increasePlaybackRateCommand = RelayCommand.Empty;
        decreasePlaybackRateCommand = RelayCommand.Empty;
        isPlaying = false;
    }
    public static readonly PlaybackController Instance = new PlaybackController();
    public bool IsPlaying
    {
        get
        {
            return isPlaying;
        }
        private set
        {
            SetProperty(value, ref isPlaying, StringTable.Resolve(1922819150));
        }
    }
    public decimal PlaybackRate
    {
        get
        {
            return playbackRate;
        }
        set
        {
            // The ticker's frequency is fixed when it is created, so a rate change during playback
            // captures the direction, then pauses and restarts so the new rate takes effect at the
            // current frame.
            if (SetProperty(value, ref playbackRate, StringTable.Resolve(1922825124)))
            {
                increasePlaybackRateCommand.RaiseCanExecuteChanged();
                decreasePlaybackRateCommand.RaiseCanExecuteChanged();
                if (IsPlaying)
                {
                    double num = GetPlaybackDirection();
                    Pause();
                    StartPlayback(num);
                }
            }
        }
    }
    public System.Windows.Input.ICommand PlayForwardCommand
    {
        get
        {
            return playForwardCommand;
        }
    }
    public System.Windows.Input.ICommand PlayBackwardCommand
    {
        get
        {
            return playBackwardCommand;
        }
    }
    public System.Windows.Input.ICommand PauseCommand
    {
        get
        {
            return pauseCommand;
        }
    }
    public System.Windows.Input.ICommand IncreasePlaybackRateCommand
    {
        get
        {
            return increasePlaybackRateCommand;
        }
    }
    public System.Windows.Input.ICommand DecreasePlaybackRateCommand
    {
        get
        {
            return decreasePlaybackRateCommand;
        }
    }
    private void PlayForward()
    {
        StartPlayback(1.0);
    }
    private void PlayBackward()
    {
        StartPlayback(-1.0);
    }
    private void StartPlayback(double direction)
    {
        Pause();
        // Signed frequency: only the sign of direction is used, scaled by the exercise Weight and
        // the rate. For example, a Weight of 30 at rate 0.5 backwards gives -15.
        double num = (double)System.Math.Sign(direction) * exercise.Weight * (double)PlaybackRate;
        // Both frame values are converted to zero-based indexes: the last set index and the
        // current frame minus one.
        ticker = new PeriodicTicker(checked(exercise.GetSetCount() - 1), num, dispatcher, 0, checked(CurrentFrameNumber - 1), System.Windows.Threading.DispatcherPriority.Render);
        ticker.AddTicked(OnTickerTicked);
        IsPlaying = true;
    }
    private void Pause()
    {
        // Guarding on IsPlaying makes repeated calls harmless. This matters because StartPlayback,
        // the setters and Dispose all call Pause unconditionally.
        if (IsPlaying)
        {
            ticker.RemoveTicked(OnTickerTicked);
            ticker.Dispose();
            ticker = null;
            IsPlaying = false;
        }
    }
    private double GetPlaybackDirection()
    {
        // Returns 1 or -1 from the running ticker's frequency sign, or 0 when paused. Callers
        // treat 0 as "do not restart".
        return (double)((IsPlaying) ? System.Math.Sign(ticker.GetFrequencyHz()) : 0);
    }
    private void IncreasePlaybackRate()
    {
        if (CanIncreasePlaybackRate())
        {
            // The mirror of the decrease step: an unlisted rate such as 0.3 gets insertion index
            // 2, which becomes 1, so the next entry chosen is 0.5. Clamping to -1..Length-2 keeps
            // the num + 1 index inside the table.
            int num = System.Array.BinarySearch<decimal>(PlaybackRates, PlaybackRate);
            if (num < 0)
            {
                num = ~num - 1;
            }
            num = System.Math.Max(-1, System.Math.Min(checked(PlaybackRates.Length - 2), num));
            PlaybackRate = PlaybackRates[checked(num + 1)];
        }
    }
    private bool CanIncreasePlaybackRate()
    {
        return PlaybackRate < PlaybackRates[checked(PlaybackRates.Length - 1)];
    }
    private bool CanDecreasePlaybackRate()
    {
        return PlaybackRate > PlaybackRates[0];
    }
    private void OnTickerTicked(object sender, System.EventArgs e)
    {
        // Writes the field through SetProperty rather than through CurrentFrameNumber, whose
        // setter would pause and recreate the ticker on every tick. The ticker's zero-based index
        // is shifted to the 1-based frame number.
        if (ticker != null && SetProperty(checked(ticker.GetCurrentIndex() + 1), ref currentFrameNumber, StringTable.Resolve(1922825105)))
        {
            UpdateCurrentFrame();
        }
    }

    public void Dispose()
    {
        Pause();
    }
    public int FrameCount
    {
        get
        {
            return frameCount;
        }
    }
    public System.TimeSpan Duration
    {
        get
        {
            return duration;
        }
    }
    public int CurrentFrameNumber
    {
        get
        {
            return currentFrameNumber;
        }
        set
        {
            double num = GetPlaybackDirection();
            Pause();
            // Clamps into 1..FrameCount, so 0 or a value past the end lands on the first or last
            // frame. With FrameCount 0 the result is 0.
            int num2 = System.Math.Min(FrameCount, System.Math.Max(1, value));
            if (SetProperty(num2, ref currentFrameNumber, StringTable.Resolve(1922825105)))
            {
                UpdateCurrentFrame();
            }
            // Only resumes if playback was running before this set. GoToNextFrame,
            // GoToPreviousFrame and GoToFirstFrame pause first, so stepping a frame always leaves
            // playback stopped.
            if (num != 0.0)
            {
                StartPlayback(num);
            }
        }
    }
    public void AddFrameChangedHandler(System.EventHandler handler)
    {
        if (exercise != null)
        {
            frameChanged = (System.EventHandler)System.Delegate.Combine(frameChanged, handler);
        }
    }
    public void RemoveFrameChangedHandler(System.EventHandler handler)
    {
        frameChanged = (System.EventHandler)System.Delegate.Remove(frameChanged, handler);
    }
    public System.TimeSpan CurrentFrameTime
    {
        get
        {
            return currentFrameTime;
        }
        private set
        {
            SetProperty(value, ref currentFrameTime, StringTable.Resolve(1922825208));
        }
    }
    public ChartItemInfo CurrentFrameData
    {
        get
        {
            return currentFrameData;
        }
        private set
        {
            SetProperty(value, ref currentFrameData, StringTable.Resolve(1922823757));
        }
    }
    public System.Windows.Input.ICommand NextFrameCommand
    {
        get
        {
            return nextFrameCommand;
        }
    }
    public System.Windows.Input.ICommand PreviousFrameCommand
    {
        get
        {
            return previousFrameCommand;
        }
    }
    public System.Windows.Input.ICommand FirstFrameCommand
    {
        get
        {
            return firstFrameCommand;
        }
    }
    public System.Windows.Input.ICommand LastFrameCommand
    {
        get
        {
            return lastFrameCommand;
        }
    }
    private void GoToNextFrame()
    {
        if (CanGoToNextFrame())
        {
            Pause();
            CurrentFrameNumber = checked(CurrentFrameNumber + 1);
        }
    }
    private bool CanGoToNextFrame()
    {
        return CurrentFrameNumber < FrameCount;
    }
    private void GoToPreviousFrame()
    {
        if (CanGoToPreviousFrame())
        {
            Pause();
            CurrentFrameNumber = checked(CurrentFrameNumber - 1);
        }
    }
    private bool CanGoToPreviousFrame()
    {
        return CurrentFrameNumber > 1;
    }
    private void GoToFirstFrame()
    {
        Pause();
        CurrentFrameNumber = 1;
    }
    private void UpdateCurrentFrame()
    {
        // Converts the 1-based frame number to a set index. The frame time is relative to set 0,
        // so frame 1 is always TimeSpan.Zero.
        TrackingSession frame = exercise.GetSets()[checked(CurrentFrameNumber - 1)];
        CurrentFrameTime = frame.GetElapsed() - exercise.GetSets()[0].GetElapsed();
        PostureSnapshot snapshot = frameSequence.BuildFrame(checked(CurrentFrameNumber - 1));
        CurrentFrameData = new ChartItemInfo(exercise, checked(CurrentFrameNumber - 1), snapshot);
        // Re-evaluated here because stepping and ticking both change the frame number, and that
        // decides whether next or previous is allowed.
        nextFrameCommand.RaiseCanExecuteChanged();
        previousFrameCommand.RaiseCanExecuteChanged();
        // The scene is updated before subscribers are notified, so a frameChanged handler sees the
        // scene already showing this frame.
        scene.FrameToDisplay = CurrentFrameData;
        ThreadPoolExtensions.RaiseEvent(frameChanged, this);
    }
}

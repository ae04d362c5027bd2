/// <summary>
/// Exercise source that fills in its result's Owner range just before the base class builds the
/// value.
/// </summary>
internal sealed class ValueSource<T> : ExerciseSource<T>
{
    protected readonly LazyValue<FrameRange> exerciseSetup;

    public ValueSource(string name, ExerciseTrackingBase tracking, LazyValue<FrameRange> exerciseSetup)
        : base(name, tracking, new DerivedResult())
    {
        this.exerciseSetup = exerciseSetup;
    }

    protected override T CreateValue() {
        var result = (DerivedResult)(object)context;
        // When no setup was supplied, Owner becomes FrameRange.Empty.
        result.Owner = exerciseSetup == null ? FrameRange.Empty : exerciseSetup.Value;
        return base.CreateValue();
    }
}

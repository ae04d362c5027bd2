/// <summary>
/// Immutable pair of a TrackedValue and a fallback Vector32. GetPrimaryFont returns its tracking
/// state, IsActive its tracked flag and GetPrimaryColor its value. Default is untracked with a zero
/// fallback.
/// </summary>
public struct ThemeSet {
    private readonly TrackedValue elements;
    private readonly Vector32 fallback;

    public ThemeSet(TrackedValue elements, Vector32 fallback) {
        this.elements = elements;
        this.fallback = fallback;
    }

    public static readonly ThemeSet Default = new ThemeSet(TrackedValue.Untracked, Vector32.Zero);

    public TrackingState GetPrimaryFont() {
        return elements.Tracking;
    }

    public bool IsActive() {
        return elements.IsTracked();
    }

    public Vector32 GetPrimaryColor() {
        return elements.Value;
    }

    public Vector32 GetFallbackColor() {
        return fallback;
    }
}

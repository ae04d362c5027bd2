using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Diagnostics.Contracts;

/// <summary>
/// Holds one frame of tracking data in arrays sized by its descriptor; two snapshots from the same
/// descriptor always have matching lengths.
/// </summary>
public sealed class StateSnapshot : ICloneable
{
    private readonly BodyModelDescriptor _source;
    private readonly TrackingState[] _trackingStates;
    private readonly Point2D[] _elements;
    private readonly Vector32[] _blocks;
    private readonly Vector42[] _parameters;
    private readonly JointState[] _progresses;
    private readonly Point2D[] _extras;

    public StateSnapshot(BodyModelDescriptor source)
    {
        _source = source;
        // The first four arrays share the length from GetRangeStart; the other two use GetCount
        // and GetDefaultValue.
        _trackingStates = new TrackingState[source.GetRangeStart()];
        _elements = new Point2D[source.GetRangeStart()];
        _blocks = new Vector32[source.GetRangeStart()];
        _parameters = new Vector42[source.GetRangeStart()];
        _progresses = new JointState[source.GetCount()];
        _extras = new Point2D[source.GetDefaultValue()];
    }

    /// <summary>
    /// Gets the descriptor this snapshot was created from.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public BodyModelDescriptor GetSource()
    {
        return _source;
    }

    /// <summary>
    /// Gets a reference to the tracking states.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public TrackingState[] GetTrackStates()
    {
        // Returns the live array, so writes through it change this snapshot.
        return _trackingStates;
    }

    /// <summary>
    /// Gets a reference to the elements.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Point2D[] GetElements()
    {
        return _elements;
    }

    /// <summary>
    /// Gets a reference to the blocks.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector32[] GetBlocks()
    {
        return _blocks;
    }

    /// <summary>
    /// Gets a reference to the parameters.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector42[] GetParameters()
    {
        return _parameters;
    }

    /// <summary>
    /// Gets a reference to the progresses.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public JointState[] GetProgresses()
    {
        return _progresses;
    }

    /// <summary>
    /// Gets a reference to the extras.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Point2D[] GetExtras()
    {
        return _extras;
    }

    /// <summary>
    /// Returns true if any of the tracking states are Tracked.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool HasTrackedState()
    {
        // Returns false when the descriptor gives a length of zero.
        return _trackingStates.Any(a => a == TrackingState.Tracked);
    }

    /// <summary>
    /// Creates a complete copy of this snapshot.
    /// </summary>
    [Pure]
    public StateSnapshot CopyState()
    {
        // Built from the same descriptor so every target array is as long as its source.
        var c = new StateSnapshot(_source);
        CopyArraysTo(c);
        return c;
    }

    object ICloneable.Clone()
    {
        return CopyState();
    }

    /// <summary>
    /// Copies each array by this snapshot's length, so the target must have arrays at least as
    /// long, or Array.Copy throws.
    /// </summary>
    public void CopyArraysTo(StateSnapshot c)
    {
        Array.Copy(this._trackingStates, c._trackingStates, this._trackingStates.Length);
        Array.Copy(this._elements, c._elements, this._elements.Length);
        Array.Copy(this._blocks, c._blocks, this._blocks.Length);
        Array.Copy(this._parameters, c._parameters, this._parameters.Length);
        Array.Copy(this._progresses, c._progresses, this._progresses.Length);
        Array.Copy(this._extras, c._extras, this._extras.Length);
    }
}

/*
 * Holds one report's tracking state: two state snapshots, a tile view, elapsed time and two plane
 * equations, all tied to a shared ReportState. The secondary store and tile view are built in the
 * constructor from the context's provider and format and are never replaced, while the primary
 * store starts null and is set from outside. Cloning creates a new session on the same context and
 * copies this state into it.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;

public sealed class TrackingSession : ObjectStore, ICloneable
{
    readonly ReportState context;
    /// <summary>
    /// Null until SetPrimaryStore is called; CopyStateTo checks for null before copying it.
    /// </summary>
    private StateSnapshot primaryStore;
    private readonly StateSnapshot secondaryStore;
    private readonly TileView metricsTracker;
    private TimeSpan elapsed;
    private PlaneEquation firstLayer;
    private PlaneEquation secondLayer;

    public TrackingSession(ReportState context)
    {
        this.context = context;
        secondaryStore = new StateSnapshot(context.GetProvider());
        metricsTracker = new TileView(context.GetFormat());
    }

    public TimeSpan GetElapsed()
    {
        return elapsed;
    }

    public void SetElapsed(TimeSpan value)
    {
        elapsed = value;
    }

    public PlaneEquation GetFirstLayer()
    {
        return firstLayer;
    }

    public void SetFirstLayer(PlaneEquation value)
    {
        firstLayer = value;
    }

    public PlaneEquation GetSecondLayer()
    {
        return secondLayer;
    }

    public void SetSecondLayer(PlaneEquation value)
    {
        secondLayer = value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ReportState GetContext()
    {
        return context;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public StateSnapshot GetPrimaryStore()
    {
        return primaryStore;
    }

    public void SetPrimaryStore(StateSnapshot value)
    {
        primaryStore = value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public StateSnapshot GetSecondaryStore()
    {
        return secondaryStore;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public TileView GetMetricsTracker()
    {
        return metricsTracker;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public BodyModelDescriptor GetProfile()
    {
        return context.GetProvider();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool HasPendingUpdates()
    {
        // Only the secondary store is consulted; the primary store does not affect the result.
        return secondaryStore.HasTrackedState();
    }

    [Pure]
    public TrackingSession CloneSession()
    {
        // The clone shares this ReportState, so its secondary store and tile view are built from
        // the same provider and format before state is copied into them.
        var clone = new TrackingSession(context);
        CopyStateTo(clone);
        return clone;
    }

    object ICloneable.Clone()
    {
        return CloneSession();
    }

    public void CopyStateTo(TrackingSession target)
    {
        // Copies into the target's existing readonly store and tile view rather than replacing
        // them.
        secondaryStore.CopyArraysTo(target.secondaryStore);
        metricsTracker.CopyTo(target.metricsTracker);
        // When this session has no primary store, the target's primary store is left untouched, so
        // a target that already had one keeps it.
        if (primaryStore != null)
            target.SetPrimaryStore(primaryStore.CopyState());
        // These values go through the setters, unlike the stores, which use their own copy
        // methods.
        target.SetElapsed(GetElapsed());
        target.SetFirstLayer(GetFirstLayer());
        target.SetSecondLayer(GetSecondLayer());
    }
}

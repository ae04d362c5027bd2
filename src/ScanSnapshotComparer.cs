/*
 * Equality comparer for StateSnapshot values. Two snapshots are equal when they share the same
 * source instance and their enum arrays match exactly in order. Their element, block, parameter
 * and extra arrays must also match in order, item by item, within one tolerance. The hash XORs the
 * source's model id hash, the sums of the enum values and the wrapping sums of per-item tolerance
 * hashes.
 */
#nullable disable
using System.Collections.Generic;
using System.Linq;

internal sealed class ScanSnapshotComparer : IEqualityComparer<StateSnapshot>
{
    private readonly ToleranceComparer pointComparer;
    private readonly PointToleranceComparer vector3Comparer;
    private readonly Vector4Comparer vector4Comparer;

    /// <summary>
    /// The default tolerance is one millionth, and all three component comparers share it.
    /// </summary>
    public ScanSnapshotComparer(double tolerance = 1.0 / 1000000.0)
    {
        this.pointComparer = new ToleranceComparer(tolerance);
        this.vector3Comparer = new PointToleranceComparer(tolerance);
        this.vector4Comparer = new Vector4Comparer(tolerance);
    }

    public double CoordinateTolerance() => this.vector3Comparer.GetTolerance();

    #nullable enable
    public bool Equals(StateSnapshot? x, StateSnapshot? y)
    {
      StateSnapshot? nullable1 = x;
      if (nullable1 == null)
        return y == null;
      StateSnapshot? nullable2 = y;
      if (nullable2 == null)
        return false;
      // Source identity is checked by reference first, so snapshots built from distinct but
      // similar sources are never equal.
      return (object) nullable1.GetSource() == (object) nullable2.GetSource() && nullable1.GetTrackStates().SequenceEqual<TrackingState>((IEnumerable<TrackingState>) nullable2.GetTrackStates()) && nullable1.GetProgresses().SequenceEqual<JointState>((IEnumerable<JointState>) nullable2.GetProgresses()) && nullable1.GetElements().SequenceEqual<Point2D>((IEnumerable<Point2D>) nullable2.GetElements(), (IEqualityComparer<Point2D>) this.pointComparer) && nullable1.GetBlocks().SequenceEqual<Vector32>((IEnumerable<Vector32>) nullable2.GetBlocks(), (IEqualityComparer<Vector32>) this.vector3Comparer) && nullable1.GetParameters().SequenceEqual<Vector42>((IEnumerable<Vector42>) nullable2.GetParameters(), (IEqualityComparer<Vector42>) this.vector4Comparer) && nullable1.GetExtras().SequenceEqual<Point2D>((IEnumerable<Point2D>) nullable2.GetExtras(), (IEqualityComparer<Point2D>) this.pointComparer);
    }

    public int GetHashCode(StateSnapshot? snapshot)
    {
      if (snapshot == null)
        return 0;
      // Uses the model id rather than the reference, so snapshots with the same source always
      // start from the same hash.
      int hashCode1 = snapshot.GetSource().GetModelId().GetHashCode();
      TrackingState[] array1 = snapshot.GetTrackStates();
      // For example, track states with values 1 and 2 add up to 3, which is XORed into the model
      // id hash.
      int num1 = hashCode1 ^ array1.Sum(state => (int) state);
      JointState[] array2 = snapshot.GetProgresses();
      int num2 = num1 ^ array2.Sum(progress => (int) progress);
      // Item hashes are added with wrapping arithmetic, so the total does not depend on item
      // order. Extras take part only in Equals and are not hashed.
      int num3 = snapshot.GetElements().Aggregate<Point2D, int>(0, (acc, point) => unchecked(acc + this.pointComparer.GetHashCode(point))),
        num4 = snapshot.GetBlocks().Aggregate<Vector32, int>(0, (acc, block) => unchecked(acc + this.HashBlock(block))),
        num5 = snapshot.GetParameters().Aggregate<Vector42, int>(0, (acc, parameter) => unchecked(acc + this.HashParameter(parameter)));
      return num2 ^ num3 ^ num4 ^ num5;
    }

    private int HashBlock(Vector32 block) => this.vector3Comparer.GetHashCode(block);

    private int HashParameter(Vector42 parameter) => this.vector4Comparer.GetHashCode(parameter);
}

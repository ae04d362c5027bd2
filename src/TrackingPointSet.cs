/*
 * Builds a fixed list of named 3D points for display from a chart item. Readings from the item's
 * owner snapshot, excluding technical points, are named by their enum display name. A
 * centre-of-mass projection is added when the snapshot's secondary status is tracked. These
 * entries are sorted by name, and measurement points are then appended in index order when
 * requested. Finally the placement is applied to every point, and the list is frozen into an
 * array.
 */
using Gallabex.Lab.Properties;
using Gallabex.PostureAssessment.TrackingPoints;
using System.Collections.Generic;
using System.Linq;

internal sealed class TrackingPointSet
{
	private readonly TrackingPointSet.TrackingPointItem[] points;

	public TrackingPointSet(ChartItemInfo item, Placement placement, bool includeMeasurements)
	{
		var list = new List<TrackingPointItem>();
		PostureSnapshot snapshot = item.GetOwner();
		if (snapshot != null)
		{
			// Each reading is taken from the primary colour of the value's current item.
			var source = (from x in snapshot.GetReadings()
						  where !PointExclusions.IsTechnicalPoint(x.Key)
						  select x).Select(x =>
						  {
							  var point = new TrackingPointItem { Name = EnumHelper.GetEnumDisplayName(x.Key, null) };
							  point.SetReading(x.Value.GetCurrentItem().GetPrimaryColor());
							  return point;
						  });
			list.AddRange(source);
			if (snapshot.GetSecondaryStatus().IsTracked())
			{
				var centerOfMass = new TrackingPointItem
				{
					Name = Resources.TrackingPointCenterOfMassProjection,
				};
				centerOfMass.SetReading(snapshot.GetSecondaryStatus().Value);
				list.Add(centerOfMass);
			}
		}
		// Sorting runs before measurements are added, so measurement points stay at the end in
		// index order rather than mixed in by name.
		list.Sort((TrackingPointItem x, TrackingPointItem y) => string.Compare(x.Name, y.Name, System.StringComparison.CurrentCultureIgnoreCase));

		if (includeMeasurements)
		{
			TrackingSession rateData = item.GetItem();
			BodyModelDescriptor measurementNames = rateData.GetProfile();
			// Indices run from 0 up to GetRangeStart() minus one, e.g. 3 gives 0, 1, 2; entries
			// with an empty name, or with no point because the shape or its blocks are null, are
			// skipped.
			list.AddRange((from index in Enumerable.Range(0, measurementNames.GetRangeStart())
						   let name = measurementNames.FormatValue(index, null)
						   let pt = item.GetItemShape()?.GetBlocks()?[index]
						   select new {name, pt}).Where(x => !string.IsNullOrEmpty(x.name) && x.pt.HasValue).Select(x =>
						   {
							   var point = new TrackingPointItem { Name = x.name };
							   point.SetReading(x.pt.Value);
							   return point;
						   }));
		}

		// The identity placement is skipped, since applying it would leave every reading
		// unchanged.
		if (placement != Placement.Identity)
		{
			foreach (TrackingPointItem trackingPoint2 in list)
			{
				trackingPoint2.SetReading(placement.Apply(trackingPoint2.GetReading()));
			}
		}

		// GetPoints exposes this array itself, and its items stay mutable through SetReading.
		points = list.ToArray();
	}

	public IReadOnlyCollection<TrackingPointItem> GetPoints()
	{
		return points;
	}

	/// <summary>
	/// A display name paired with a reading, whose X, Y and Z components are read back as double.
	/// </summary>
	public sealed class TrackingPointItem
	{
		private string name;
		private Vector32 reading;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public Vector32 GetReading()
		{
			return reading;
		}

		public void SetReading(Vector32 value)
		{
			reading = value;
		}

		public double GetX()
		{
			return GetReading().X;
		}

		public double GetY()
		{
			return GetReading().Y;
		}

		public double GetZ()
		{
			return GetReading().Z;
		}
	}
}

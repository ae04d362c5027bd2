/// <summary>
/// Reads single entries by index from a snapshot's block and element collections, with no bounds
/// checks of its own.
/// </summary>
internal static class FrameIndexer
{
	public static Vector32 GetTrackingPoint(StateSnapshot snapshot, int index)
	{
		var point = snapshot.GetBlocks()[ index ];

		return point;
	}

	public static Point2D GetProjectedPoint(StateSnapshot snapshot, int index)
	{
		var point = snapshot.GetElements()[ index ];

		return point;
	}
}

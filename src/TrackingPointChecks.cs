/*
 * Checks and reads tracking-point states by index from a snapshot or a session's primary store.
 * Inferred and Tracked both count as valid for AllPointsValid and ReadPoints, while AllTrackedIn
 * accepts only Tracked. Indices are used directly as positions in the state and block collections,
 * with no range check here.
 */
using System.Collections.Generic;

internal static class TrackingPointChecks
{
	/// <summary>
	/// Returns true for an empty index sequence, and stops at the first invalid state.
	/// </summary>
	public static bool AllPointsValid(StateSnapshot snapshot, IEnumerable<int> indices)
	{
		foreach (int item in indices)
		{
			if (!IsValidState(snapshot.GetTrackStates()[item]))
			{
				return false;
			}
		}

		return true;
	}

	public static bool IsValidState(TrackingState state)
	{
		return state == TrackingState.Inferred || state == TrackingState.Tracked;
	}

	public static bool AllTrackedIn(TrackingSession session, IEnumerable<int> indices)
	{
		// A null session gives false even when the index sequence is empty.
		if (session == null)
		{
			return false;
		}

		StateSnapshot snapshot = session.GetPrimaryStore();
		foreach (int item in indices)
		{
			if (snapshot.GetTrackStates()[item] != TrackingState.Tracked)
			{
				return false;
			}
		}

		return true;
	}

	public static Dictionary<int, Vector32> ReadPoints(TrackingSession session, IEnumerable<int> indices)
	{
		Dictionary<int, Vector32> dictionary = new Dictionary<int, Vector32>();
		// A null session yields an empty dictionary rather than null.
		if (session == null)
		{
			return dictionary;
		}

		StateSnapshot snapshot = session.GetPrimaryStore();
		foreach (int item in indices)
		{
			AddIfValid(snapshot, dictionary, item);
		}

		return dictionary;
	}

	private static void AddIfValid(StateSnapshot snapshot, Dictionary<int, Vector32> points, int index)
	{
		if (IsValidState(snapshot.GetTrackStates()[index]))
		{
			// A duplicate index overwrites its own key, so each index appears at most once in the
			// result.
			points[index] = snapshot.GetBlocks()[index];
		}
	}
}

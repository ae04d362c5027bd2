/*
 * Stores and reads typed data on records and sessions through Get and Set calls keyed by private
 * Guids, so only these helpers can reach the entries. Joint states and calibration live on a
 * Record. A session's cached status pairs live on a TrackingSession and are created on first read.
 */
using System;
using System.Collections.Generic;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment.TrackingPoints;

internal static class CapturedDataExtensions
{
	/// <summary>
	/// Each key comes from Guid.NewGuid when the type is initialised, so it differs on every run
	/// and cannot match an entry stored under a key from another run.
	/// </summary>
	static readonly Guid jointStates_sharedData_key = Guid.NewGuid();
	static readonly Guid calibration_sharedData_key = Guid.NewGuid();
	static readonly Guid cachedItems_sharedData_key = Guid.NewGuid();

	public static Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> GetJointStates(this Record record) { return record.Get<Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>>>(jointStates_sharedData_key); }
	public static void SetJointStates(this Record record, Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> data) { record.Set<Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>>>(jointStates_sharedData_key, data); }

	/// <summary>
	/// Calibration pairs a per-point Vector32 map with a single double, carried together in one
	/// Tuple.
	/// </summary>
	public static Tuple<Dictionary<TrackingPointType, Vector32>, double> GetCalibration(this Record record) { return record.Get<Tuple<Dictionary<TrackingPointType, Vector32>, double>>(calibration_sharedData_key); }
	public static void SetCalibration(this Record record, Tuple<Dictionary<TrackingPointType, Vector32>, double> data) { record.Set<Tuple<Dictionary<TrackingPointType, Vector32>, double>>(calibration_sharedData_key, data); }

	public static IEnumerable<StatusPair> GetCachedItems(this TrackingSession session)
	{
		IEnumerable<StatusPair> items = session.Get<IEnumerable<StatusPair>>(cachedItems_sharedData_key);
		// When nothing is stored yet, a new empty list is stored under the key and then returned,
		// so this method never returns null.
		if(items == null)
		{
			items = new List<StatusPair>();
			SetCachedItems(session, items);
		}
		return items;
	}
	public static void SetCachedItems(this TrackingSession session, IEnumerable<StatusPair> data) { session.Set<IEnumerable<StatusPair>>(cachedItems_sharedData_key, data); }
}

/*
 * Holds one posture result: a score, three tracked statuses and a per-point map of selection
 * states, each read and written through get and set methods. The status setters are internal to
 * the assembly, while the readings and score can be set from outside it.
 */
using System.Collections.Generic;
using Gallabex.PostureAssessment.TrackingPoints;

public sealed class PostureSnapshot
{
	/// <summary>
	/// One shared empty map, allocated once, is the default readings for every instance, so
	/// GetReadings returns an empty map rather than null until SetReadings is called.
	/// </summary>
	private static readonly IReadOnlyDictionary<TrackingPointType, SelectionState> emptyReadings = new Dictionary<TrackingPointType, SelectionState>(0);

	private double                                                score;
	/// <summary>
	/// Statuses start as Untracked and the score as zero until a setter runs.
	/// </summary>
	private TrackedValue                                          primaryStatus   = TrackedValue.Untracked;
	private TrackedValue                                          secondaryStatus = TrackedValue.Untracked;
	private TrackedValue                                          tertiaryStatus  = TrackedValue.Untracked;
	private IReadOnlyDictionary<TrackingPointType, SelectionState> readings        = emptyReadings;

	public TrackedValue GetPrimaryStatus() { var r = this; return r.primaryStatus; }
	internal void       SetPrimaryStatus(TrackedValue v) { this.primaryStatus = v; }
	public TrackedValue GetSecondaryStatus() { var r = this; return r.secondaryStatus; }
	internal void       SetSecondaryStatus(TrackedValue v) { this.secondaryStatus = v; }
	public TrackedValue GetTertiaryStatus() { var r = this; return r.tertiaryStatus; }
	internal void       SetTertiaryStatus(TrackedValue v) { this.tertiaryStatus = v; }
	public IReadOnlyDictionary<TrackingPointType, SelectionState> GetReadings() { var r = this; return r.readings; }
	public void SetReadings(IReadOnlyDictionary<TrackingPointType, SelectionState> v) { this.readings = v; }
	public double       GetScore() { var r = this; return r.score; }
	public void         SetScore(double v) { this.score = v; }
}

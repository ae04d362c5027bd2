/*
 * Holds numeric weights as mutable public static fields: one scalar scale, one ratio, and several
 * three-component vectors, most of which act only on the third component. Because the fields are
 * not readonly, any code can change them at run time.
 */
using Gallabex.PostureAssessment.TrackingPoints;

internal static class ScoringWeights
{
    public static double ScoreScale = 1.8;

    public static Vector32 NeckOffsetWeight = new Vector32( 0.0, 0.0, 6E-2 );
    public static Vector32 TrunkOffsetWeight = new Vector32( 0.0, 0.0, 7E-2 );
    public static double ToleranceRatio = 5E-2;
    public static Vector32 LeftShiftWeight = new Vector32( 2E-2, 0.0, 1E-2 );
    /// <summary>
    /// Mirrors LeftShiftWeight in the first component and matches it in the third.
    /// </summary>
    public static Vector32 RightShiftWeight = new Vector32( -2E-2, 0.0, 1E-2 );
    public static Vector32 DepthLowerWeight = new Vector32( 0.0, 0.0, -0.12 );
    public static Vector32 DepthRaiseWeight = new Vector32( 0.0, 0.0, 1E-2 );
    public static Vector32 SmallDropWeight = new Vector32( 0.0, 0.0, -3E-2 );
    public static Vector32 LargeDropWeight = new Vector32( 0.0, 0.0, -6E-2 );
    public static Vector32 SmallRaiseWeight = new Vector32( 0.0, 0.0, 3E-2 );
}

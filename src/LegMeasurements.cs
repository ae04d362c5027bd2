/// <summary>
/// One leg's shank point with its per-frame knee points, ankle-level points and leg angle cosines.
/// </summary>
internal struct LegMeasurements<A, B, C, D>
{
    public readonly A Shank;
    public readonly B KneePoints;
    public readonly C AnkleReferencePoints;
    public readonly D CosLegAngles;

    public LegMeasurements(A shank, B kneePoints, C ankleReferencePoints, D cosLegAngles)
    {
        Shank = shank;
        KneePoints = kneePoints;
        AnkleReferencePoints = ankleReferencePoints;
        CosLegAngles = cosLegAngles;
    }
}

using Gallabex.PostureAssessment.TrackingPoints;

/// <summary>
/// Technical points are helpers of the analysis and are hidden from the lists shown to the user.
/// </summary>
internal static class PointExclusions
{
    public static bool IsTechnicalPoint(TrackingPointType type)
    {
        switch (type)
        {
            case TrackingPointType.TechnicalHipsMiddleAnatomic:
            case TrackingPointType.TechnicalPointAnkleLeft:
            case TrackingPointType.TechnicalPointAnkleRight:
            case TrackingPointType.TechnicalFootCenterLeft:
            case TrackingPointType.TechnicalFootCenterRight:
            case TrackingPointType.TechnicalFootTipLeft:
            case TrackingPointType.TechnicalFootTipRight:
                return true;
        }

        return false;
    }
}

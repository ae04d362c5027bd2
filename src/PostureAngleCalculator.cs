/*
 * Computes left and right posture angles for the current step from a 2D point series. The step's
 * position within the source frame range picks a crossing index in the points. The points up to
 * and including it, and the points from it onward, each get an ellipse-orientation fit that
 * becomes an angle, and the X and Y offsets across each part are stored too. A step outside the
 * frame range, or an empty series, gives the fallback pair LeftAngle -PI and RightAngle 0.
 */
using System;
using System.Linq;

public sealed class PostureAngleCalculator : CompositeMeasure<FigureSet>
{
    protected IPointSeriesSource PoseSource;
    protected LazyValue<int> StepIndex;

    public PostureAngleCalculator(
        string id,
        IPointSeriesSource poseSource,
        LazyValue<int> stepIndex)
        : base(id, poseSource.GetLazySeries(), stepIndex)
    {
        PoseSource = poseSource;
        StepIndex = stepIndex;
    }

    protected override FigureSet CreateValue()
    {
        FigureSet result = new FigureSet();

        var points = PoseSource.GetSeries().GetValues();
        FrameRange timePoints = PoseSource.GetFrameRange();
        Int32 timeValue = StepIndex.Value;
        // Requiring StartFrame <= timeValue < EndFrame also rules out a zero-length range, so the
        // division below never divides by zero, and it keeps crossIndex below points.Count.
        if (timeValue < timePoints.StartFrame || timeValue >= timePoints.EndFrame || points.Count == 0)
        {
            result.LeftAngle = -Math.PI;
            result.RightAngle = 0;
        }
        else
        {
            Point2D middlePoint = points[0];

            // Integer arithmetic truncates: with frames 100 to 200, step 150 and 40 points,
            // crossIndex is 50 * 40 / 100 = 20.
            int crossIndex = (timeValue - timePoints.StartFrame) * points.Count / (timePoints.EndFrame - timePoints.StartFrame);

            double angleBetweenLegs;
            double standingHight;
            double correction;
            // The left fit needs at least five points (indices 0 through crossIndex); with fewer,
            // LeftAngle keeps the fallback -PI.
            if (crossIndex > 3)
            {
                StatsExtensions.ComputeEllipseOrientation(points.Take(crossIndex + 1).ToArray(), out angleBetweenLegs, out standingHight, out correction);

                standingHight *= 0.01;

                if (Math.Abs(angleBetweenLegs) >= 0.0)
                {
                    if (angleBetweenLegs < 0.0)
                    {
                        angleBetweenLegs += Math.PI;
                    }
                }
                else if (points[crossIndex].X > middlePoint.X)
                {
                    angleBetweenLegs += Math.PI;
                }

                // A fitted orientation of 0 gives LeftAngle -PI/2, while the right side below uses
                // +PI/2, so the two sides are mirrored.
                result.LeftAngle = (-(Math.PI * 0.5) - angleBetweenLegs);
                result.LeftDistY = points[crossIndex].Y - points[0].Y; // mm
                result.LeftDistX = points[crossIndex].X - points[0].X; // mm
            }
            else
            {
                result.LeftAngle = -Math.PI;
            }

            // The right part, from crossIndex to the end, must hold at least four points;
            // otherwise RightAngle stays 0.
            if (points.Count - crossIndex > 3)
            {                
                StatsExtensions.ComputeEllipseOrientation(points.Skip(crossIndex).ToArray(), out angleBetweenLegs, out standingHight, out correction);

                standingHight *= 0.01;

                if (Math.Abs(angleBetweenLegs) >= 0.0)
                {
                    if (angleBetweenLegs < 0.0)
                    {
                        angleBetweenLegs += Math.PI;
                    }
                }
                else if (points[crossIndex].X > middlePoint.X)
                {
                    angleBetweenLegs += Math.PI;
                }

                result.RightAngle = ((Math.PI * 0.5) - angleBetweenLegs);
                result.RightDistY = points[points.Count-1].Y - points[crossIndex].Y; // mm
                result.RightDistX = points[points.Count-1].X - points[crossIndex].X; // mm
            }
            else
            {
                result.RightAngle = 0.0;
            }                
        }
        return result;
    }    
}

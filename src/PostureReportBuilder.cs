using System;
using System.Globalization;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment;

/// <summary>
/// The figures and texts of the feedback pages shown after an assessment, one figure per
/// exercise view.
/// </summary>
public sealed class PostureReportBuilder
{
    private readonly AssessmentBundle bundle;
    private readonly CultureInfo culture;
    private readonly Gender gender;

    public PostureReportBuilder(AssessmentBundle bundle, Record record, CultureInfo culture)
    {
        this.bundle = bundle;
        this.culture = culture;
        gender = record.GetSubject()?.GetGender() ?? Gender.Unknown;
    }

    /// <summary>
    /// Standing, front view.
    /// </summary>
    public IPageLayout GetStandingFrontFigure()
    {
        return new StandingFrontFigure(bundle, gender, culture);
    }

    /// <summary>
    /// Standing, side view.
    /// </summary>
    public IPageLayout GetStandingSideFigure()
    {
        return new StandingSideFigure(bundle, gender, culture);
    }

    /// <summary>
    /// Balance on both legs.
    /// </summary>
    public IPageLayout GetBalanceBothLegsFigure()
    {
        return new BalanceBothLegsFigure(bundle, culture);
    }

    /// <summary>
    /// Balance on the left leg.
    /// </summary>
    public IPageLayout GetBalanceLeftFigure()
    {
        return new BalanceLeftFigure(bundle, culture);
    }

    /// <summary>
    /// Balance on the right leg.
    /// </summary>
    public IPageLayout GetBalanceRightFigure()
    {
        return new BalanceRightFigure(bundle, culture);
    }

    /// <summary>
    /// Side bend.
    /// </summary>
    public IPageLayout GetSideBendFigure()
    {
        return new SideBendFigure(bundle, gender, culture);
    }

    /// <summary>
    /// Squat on both legs.
    /// </summary>
    public IPageLayout GetSquatFigure()
    {
        return new SquatFigure(bundle, gender, culture);
    }

    /// <summary>
    /// Squat on the left leg.
    /// </summary>
    public IPageLayout GetSquatLeftFigure()
    {
        return new SquatLeftFigure(bundle, gender, culture);
    }

    /// <summary>
    /// Squat on the right leg.
    /// </summary>
    public IPageLayout GetSquatRightFigure()
    {
        return new SquatRightFigure(bundle, gender, culture);
    }

    /// <summary>
    /// The height loss, as the summary report writes it.
    /// </summary>
    public string GetHeightLoss()
    {
        return NumberFormatting.FormatPercent(bundle.GetStandStill().GetStandingHeight().Value, 1, culture);
    }

    /// <summary>
    /// The difference between the side bends to the left and to the right.
    /// </summary>
    public string GetSideBendDifference()
    {
        var exercise = bundle.GetSideBend();
        return NumberFormatting.FormatPercent(Math.Abs(exercise.GetLeftShoulderAngle().Value - exercise.GetRightShoulderAngle().Value), 1, culture);
    }

    /// <summary>
    /// The frames the analysis found for the exercise, from the first to the last; empty when it
    /// found none.
    /// </summary>
    public FrameRange GetFrameRange(ExerciseRecord exercise)
    {
        var ranges = bundle.GetOrderedResults(exercise.GetExerciseId());
        if (ranges.Count == 0)
        {
            return FrameRange.Empty;
        }
        var result = ranges[0];
        for (var i = 1; i < ranges.Count; i++)
        {
            var range = ranges[i];
            result = FrameRange.Union(ref result, ref range);
        }
        return result;
    }
}

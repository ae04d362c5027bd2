using System.Globalization;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment;

/// <summary>
/// The figure of the standing side view: the template of the subject's gender as it is.
/// </summary>
internal sealed class StandingSideFigure : ReportOverlayBase
{
    public StandingSideFigure(AssessmentBundle bundle, Gender gender, CultureInfo culture) : base(bundle, culture, ReportStyles.GenderLabelFor(gender))
    {
    }
}

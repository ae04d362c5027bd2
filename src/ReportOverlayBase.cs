using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment;
using PdfSharp.Drawing;

// Overlaying different statements in the appropriate place where needed or
// appropriate
internal abstract class ReportOverlayBase : GraphicElement
{
    private readonly AssessmentBundle m_assessment;
    private readonly System.Globalization.CultureInfo m_culture;

    public ReportOverlayBase(AssessmentBundle Assessment, System.Globalization.CultureInfo Culture, string Name) : base( Name )
    {
        // All text drawn by this overlay is resolved against this one culture.
        m_assessment = Assessment;
        m_culture = Culture;
    }

    // Exposure to others - collate these for both language and data.
    protected AssessmentBundle GetBundle()
    {
        return m_assessment;
    }

    protected System.Globalization.CultureInfo GetCulture()
    {
        return m_culture;
    }

    // Some uses override unsuitability resources. This checks for the single
    // no-roi case, which is not a good reason to override.
    protected static bool HasReportableFailures( HashSet<ExerciseFailureReason> Failures )
    {
        // Null means no failures were recorded.
        if ( Failures is null )
            return false; 
        // NoROI counts only when it is the sole reason. NoROI together with any other reason is
        // reportable, and an empty non-null set also returns true.
        if ( Failures.Count == 1 &&
             Failures.Contains(ExerciseFailureReason.NoROI))
            return false;
        return true;
    }

    // Paint a page wide statement about the failed exercises at the bottom of the area.
    protected void DrawFailedExercisesOverlay(XGraphics Graphics, double Scale)
    {
        // The anchors 0.5 and 1.0 go with the area's centre X and bottom edge. Every size, the pen
        // and the style take Scale, so the box keeps its proportions at any zoom.
        DiagramPainter.DrawTextBox( Graphics,
                                    GetLocalizedText( () => Gallabex.Reports.Properties.Resources.ReportOverlayFailedExercises ),
                                     0.5,
                                     1.0,
                                     GetViewBox().Center.X,
                                     GetViewBox().Bottom,
                                     ReportStyles.BoxHeight * Scale,
                                     ReportStyles.SpacingSmall * Scale,
                                     ReportStyles.BoxWidth * Scale,
                                     ReportStyles.IconSize * Scale,
                                     ReportStyles.Margin * Scale,
                                     ReportStyles.Padding * Scale,
                                     ReportStyles.LineWidth * Scale,
                                     ReportStyles.CreateThinPaleGrayPen( Scale ),
                                     ReportStyles.CreateWhiteBrush(),
                                     ReportStyles.CreateSmallGridStyle( Scale ) );
    }

    // Show the message for a report without content.
    protected void DrawEmptyState()
    {
        // Resolved through StringTable rather than GetLocalizedText, so the stored culture is not
        // passed.
        ShowMessage( StringTable.Resolve( 1922787295 ) );
    }

    // Add a generic message about the lack of a measurement value.
    protected void DrawNotEstimatedOverlay(XGraphics Graphics, double X, double Y, double Scale)
    {
        // The anchors 0.5 and 0.5 pair with X and Y, so callers pass the point the box is placed
        // around.
        DiagramPainter.DrawTextBox( Graphics,
                                    GetLocalizedText( () => Gallabex.Reports.Properties.Resources.ReportOverlayNotEstimated ),
                                     0.5, 0.5,
                                     X, Y,
                                     ReportStyles.ColumnWidth * Scale,
                                     ReportStyles.RowHeight * Scale,
                                     ReportStyles.ChartWidth * Scale,
                                     ReportStyles.ChartHeight * Scale,
                                     ReportStyles.LabelSize * Scale,
                                     ReportStyles.CaptionSize * Scale,
                                     ReportStyles.LineWidthThin * Scale,
                                     ReportStyles.CreateThinPaleGrayPen( Scale ),
                                     ReportStyles.CreateWhiteBrush(),
                                     ReportStyles.CreateGridStyle( Scale ) );
    }

    // Helper to get culture-dependent resources. 
    protected string GetLocalizedText(Expression<Func<string>> func)
    {
        // Takes an expression so that the resource member itself can be looked up for the stored
        // culture instead of being read as a value.
        return EnumHelper.GetMemberDisplayName( func, GetCulture() ); 
    }
}

/*
 * Draws a figure of two fill bars and a plotted profile from the bundle's stand-still face view.
 * ApplyLayout first shifts the two bars by half the gap between the scaled score and the anchored
 * bar height, then widens the view box to make room. DrawContent plots the profile points and
 * connecting lines and, when captions are enabled, writes a rounded score and its complement to
 * 100 at two marker circles. DrawOverlay adds the profile's centroid under the global
 * transformation. Captions start enabled.
 */
using Gallabex.PostureAssessment;
using System;
using System.Globalization;
using PdfSharp.Drawing;
using Svg;

internal sealed class BalanceBothLegsFigure : PlotSeriesBase
{
    /// <summary>
    /// Only gates the two score captions in DrawContent; points, lines and the overlay are drawn
    /// regardless.
    /// </summary>
    bool captionsEnabled;

    public BalanceBothLegsFigure(AssessmentBundle bundle, System.Globalization.CultureInfo culture) : base(bundle, culture, ReportStyles.ReportHeader)
    {
        SetCaptionsEnabled(true);
    }

    public bool AreCaptionsEnabled()
    {
        return captionsEnabled;
    }

    public void SetCaptionsEnabled(bool value)
    {
        captionsEnabled = value;
    }

    protected override void ApplyLayout()
    {
        base.ApplyLayout();

        float shift;

        // The score is converted to drawing units so it can be compared with the anchor values
        // read from the SVG.
        double graphicScale = GetUnitScale();
        double width = GetBundle().GetStandStillFaceView().ScoreSignal().Value * graphicScale;
        double height = GetAnchorValue("fillbar-height");

        double partMaxWidth = GetAnchorValue("fillbar-max-width");

        // Half the difference is applied to each bar. Example: width 80 and height 100 give shift
        // −10.
        shift = (float)(0.5 * (width - height));
        // A negative shift is capped at half the maximum part width. Example: with shift −10 and
        // max width 15, −20 < −15, so shift becomes −7.5.
        if (2.0f * shift < -partMaxWidth)
        {
            shift = -(float)(0.5 * partMaxWidth);
        }

        SvgVisualElement leftBar = GetSvgElementByID<SvgVisualElement>("fillbar-shoulder-left");
        SvgVisualElement rightBar = GetSvgElementByID<SvgVisualElement>("fillbar-shoulder-right");

        // The two bars always move in opposite directions; isReversed swaps which direction each
        // one takes.
        double rightShift = isReversed ? shift : -shift;
        leftBar.Transforms.Add(new Svg.Transforms.SvgTranslate((float)(rightShift * -1)));
        rightBar.Transforms.Add(new Svg.Transforms.SvgTranslate((float)rightShift));
        // Only a positive shift widens the view box, by that amount on each side; e.g. shift 10
        // moves X by −10 and adds 20 to the width.
        float padding = shift > 0 ? shift : 0;
        var viewbox = GetViewBox();
        SetViewBox(new XRect(viewbox.X - padding, viewbox.Y, viewbox.Width + 2.0f * padding, viewbox.Height));
    }

    protected override void DrawContent(XGraphics gfx)
    {
        StandStillFaceView tracker = GetBundle().GetStandStillFaceView();

        this.DrawPoints(gfx, tracker.GetProfile().Value.GetValues());

        this.DrawConnectingLines(gfx, tracker.GetItems());

        if (AreCaptionsEnabled())
        {
            // values 
            double score = Math.Round(tracker.Score());
            ColorLabelStyle style = ReportStyles.CreateLargeMarkerStyle(radius);

            // If a marker circle is missing from the SVG, its caption is skipped silently.
            SvgCircle svgText = GetSvgDocument().GetElementById<SvgCircle>("valueMarker1");
            if (svgText != null)
            {
                GraphicsExtensions.DrawAlignedText(gfx, style, (float)svgText.CenterX, (float)svgText.CenterY, NumberFormatting.FormatRoundedWhole(score, GetCulture()), XStringAlignment.Center, XLineAlignment.Center);
            }

            // The second marker shows the complement of the rounded score, e.g. 62.4 rounds to 62,
            // so 38 is shown.
            score = 100 - score;
            svgText = GetSvgDocument().GetElementById<SvgCircle>("valueMarker2");
            if (svgText != null)
            {
                GraphicsExtensions.DrawAlignedText(gfx, style, (float)svgText.CenterX, (float)svgText.CenterY, NumberFormatting.FormatRoundedWhole(score, GetCulture()), XStringAlignment.Center, XLineAlignment.Center);
            }
        }
    }

    protected override void DrawOverlay(XGraphics gfx, XMatrix globalTransformation)
    {
        this.DrawCentroid(gfx, GetBundle().GetStandStillFaceView().GetProfile().Value.GetValues(), globalTransformation);
    }
}

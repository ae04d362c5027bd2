/*
 * Draws a time chart of a sagittal and a lateral series and marks, on each, the sample where its
 * derivative has the largest magnitude. Draw sets up a ChartPainter over a plot area centred on
 * the origin and draws the axes and both series. It then calls DrawSequenceDerivative for the
 * sagittal series and passes that label's bounds to the lateral call, so the second label can
 * avoid the first. Legend visibility, the legend's horizontal offset and the forward-view axis
 * wording are settings that default to visible, 55 and off.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PdfSharp.Drawing;
using Gallabex.PostureAssessment;
using Gallabex.Reports.Properties;

internal sealed class PostureChartDrawable : DrawableElement
{
    private readonly AssessmentBundle bundle;

    private readonly DataSeries<double> sagittalSequence;

    private readonly DataSeries<double> lateralSequence;

    private readonly DataSeries<double> sagittalSequenceDerivative;

    private readonly DataSeries<double> lateralSequenceDerivative;

    private readonly double verticalScale;

    private double width;

    private double height;

    private string caption;

    private bool legendVisible;

    private double timeOffset;

    private bool isForwardView;

    internal PostureChartDrawable(AssessmentBundle bundle, CultureInfo culture, string caption, DataSeries<double> sagittalSequence, DataSeries<double> lateralSequence, DataSeries<double> sagittalSequenceDerivative, DataSeries<double> lateralSequenceDerivative, double verticalScale, double width, double height)
    : base(culture)
    {
        this.bundle = bundle;
        this.caption = caption;
        this.sagittalSequence = sagittalSequence;
        this.lateralSequence = lateralSequence;
        this.sagittalSequenceDerivative = sagittalSequenceDerivative;
        this.lateralSequenceDerivative = lateralSequenceDerivative;
        this.verticalScale = verticalScale;
        this.width = width;
        this.height = height;
        this.SetLegendVisible(true);
        this.SetTimeOffset(55.0);
        this.SetIsForwardView(false);
    }

    public bool GetLegendVisible() { return this.legendVisible; }

    public void SetLegendVisible(bool visible) { this.legendVisible = visible; }

    public double GetTimeOffset() { return this.timeOffset; }

    public void SetTimeOffset(double offset) { this.timeOffset = offset; }

    public bool GetIsForwardView() { return this.isForwardView; }

    public void SetIsForwardView(bool forwardView) { this.isForwardView = forwardView; }

    /// <summary>
    /// Returns the largest absolute value over both sequences, or 0 when both are empty; for {1,
    /// -3} and {2} it returns 3.
    /// </summary>
    public static double MaxMagnitude(IEnumerable<double> first, IEnumerable<double> second)
    {
        double result = 0.0;
        if (first.Any())
        {
            result = Math.Max(result, first.Max(v => Math.Abs(v)));
        }

        if (second.Any())
        {
            result = Math.Max(result, second.Max(v => Math.Abs(v)));
        }

        return result;
    }

    /// <inheritdoc/>
    public override void Draw(XGraphics gfx, DrawContext context)
    {
        // The plot spans -width/2 to +width/2 across and -height/2 to +height/2 down, so it is
        // centred on the drawing origin.
        ChartPainter painter = new ChartPainter(gfx, -this.width / 2.0, -this.height / 2.0, this.width, this.height, this.Culture);
        painter.SetShowXLabels(true);
        painter.SetShowYLabels(true);
        painter.SetTickScale(100.0);

        // Kreslí osy s definicemi a popisky.
        painter
            .WithAxisPen(ReportStyle.FaintLine)
            .WithTextBrush(ReportStyle.NormalLabelStyle)
            .WithTickLength(ReportStyle.MinScale)
            .SetLeaderLength(ReportStyle.MaxScale)
            .ScaleToSeries(new IEnumerable<double>[] { this.sagittalSequence?.GetKeys(), this.lateralSequence?.GetKeys() })
            .SetVerticalScale(this.verticalScale)
            .DrawXAxis(20, null, this.Localize(() => Resources.TimeAxisLabel))
            .DrawYAxis(
                4,
                this.GetIsForwardView() ?
                    this.Localize(() => Resources.ForwardLeftLabel) :
                    this.Localize(() => Resources.ForwardMedialLabel),
                this.GetIsForwardView() ?
                    this.Localize(() => Resources.BackwardRightLabel) :
                    this.Localize(() => Resources.BackwardLateralLabel));

        // Kreslí sekvence.
        if (this.GetLegendVisible())
        {
            // Legend entries sit 6 units below the plot's bottom edge. The sagittal entry is
            // timeOffset units right of the left edge and the lateral entry 46 units further; with
            // width 400 and the default 55 they start at x = -145 and x = -99.
            painter.DrawSeries(ReportStyle.WarningDashedLine, this.sagittalSequence, this.Localize(() => Resources.SagittalSequenceLegend), this.GetTimeOffset() - this.width / 2.0, 6.0 + this.height / 2.0)
                .DrawSeries(ReportStyle.BlueLine, this.lateralSequence, this.Localize(() => Resources.LateralSequenceLegend), this.GetTimeOffset() + 46.0 - this.width / 2.0, 6.0 + this.height / 2.0);
        }
        else
        {
            painter.DrawSeries(ReportStyle.WarningDashedLine, this.sagittalSequence, null, 0.0, 0.0)
                .DrawSeries(ReportStyle.BlueLine, this.lateralSequence, null, 0.0, 0.0);
        }

        // The sagittal label is placed first. Its bounds, which are empty if that series has no
        // data, let the lateral label switch edges to avoid overlapping it.
        XRect sagittalLegendBounds = this.DrawSequenceDerivative(painter, ReportStyle.WarningDashedLine, false, null);
        this.DrawSequenceDerivative(painter, ReportStyle.BlueLine, true, sagittalLegendBounds);
    }

    /// <summary>
    /// Returns the bounds of the label box it drew, or XRect.Empty without drawing when the series
    /// or its derivative is null or empty.
    /// </summary>
    private XRect DrawSequenceDerivative(ChartPainter painter, DashedStroke sequencePen, bool isLateral, XRect? avoidBounds = null)
    {
        XRect result;

        DataSeries<double> sequence = isLateral ? this.lateralSequence : this.sagittalSequence;
        DataSeries<double> sequenceDerivative = isLateral ? this.lateralSequenceDerivative : this.sagittalSequenceDerivative;
        DataSeries<double> oppositeSequence = isLateral ? this.sagittalSequence : this.lateralSequence;

        if (sequence == null || sequence.GetCount() == 0 || sequenceDerivative == null || sequenceDerivative.GetCount() == 0)
        {
            result = XRect.Empty;
        }
        else
        {
            // Vyhledání místa s nejvyšší rychlostí
            int argmaxIndex = StatsExtensions.IndexOfMin(sequenceDerivative.GetValues().Select(v => -Math.Abs(v)));
            double maxV;
            double value;
            double oppositeValue;

            // IndexOfMin over negated magnitudes picks the largest absolute derivative, so {0.2,
            // -0.5, 0.3} gives index 1. That index is also read from the sequence, so both series
            // must be index-aligned.
            maxV = sequenceDerivative.GetValues()[argmaxIndex];
            value = sequence.GetValues()[argmaxIndex];
            double time = sequence.GetKeys()[argmaxIndex];
            // The opposite series is read at the key nearest in time, since its keys need not
            // match. Without that series the label's own value is used, which sends the label to
            // the upper edge.
            oppositeValue = (oppositeSequence != null && oppositeSequence.GetCount() != 0 ?
                oppositeSequence.GetValues()[StatsExtensions.IndexOfMin(oppositeSequence.GetKeys().Select(key => Math.Abs(key - time)))] : value);

            // The peak is shown as an absolute value times 100, so a derivative of -0.123 passes
            // 12.3 to the localized format string.
            string label = String.Format(this.Culture, (isLateral ? this.Localize(() => Resources.Lateral) : this.Localize(() => Resources.AnteriorPosterior)) + StringTable.Resolve(1922795229) + this.Localize(() => Resources.MaxVelocityFormatString), Math.Abs(maxV) * 100.0);
            ColorLabelStyle labelStyle = ReportStyle.NormalLabelStyle;
            labelStyle.Color = sequencePen.Color;
            XSize labelSize = painter.Graphics.MeasureString(label, GraphicsExtensions.CreateFont(labelStyle));

            double labelHeight = labelSize.Height + 0.5;
            double labelWidth = labelSize.Width + 2.0;
            // The label is centred on the peak's x, clamped to the right edge, then clamped to 8
            // units in from the left, so the left clamp wins for labels wider than the plot. With
            // Left -200, Width 400, label width 60 and peak x 190, labelX becomes 140.
            double labelX = painter.ToScreenX(time) - labelWidth / 2.0;
            if ((labelX + labelWidth) > (painter.Left + painter.Width))
            {
                labelX = painter.Left + painter.Width - labelWidth;
            }

            if (labelX < (painter.Left + 8.0))
            {
                labelX = painter.Left + 8.0;
            }

            // The two candidate boxes overhang the plot's top and bottom edges by one unit.
            XRect desiredUpperLabelBounds = new XRect(labelX, painter.Top - 1.0, labelWidth, labelHeight);
            XRect desiredLowerLabelBounds = new XRect(labelX, painter.Top + painter.Height - labelHeight + 1.0, labelWidth, labelHeight);
            // A series at or above the other series at its peak gets the upper box; otherwise it
            // gets the lower box.
            bool isUpper = value >= oppositeValue;

            result = isUpper ? desiredUpperLabelBounds : desiredLowerLabelBounds;

            if (
                avoidBounds.HasValue
            )
            {
                XRect avoidSequenceBounds = avoidBounds.Value;
                // The other label's box grows by 5 on each side and by 1 above and below. If that
                // still touches this label, the label flips to the opposite edge without a second
                // check.
                avoidSequenceBounds.Inflate(5.0, 1.0);

                if (avoidSequenceBounds.IntersectsWith(result))
                {
                    result = !isUpper ? desiredUpperLabelBounds : desiredLowerLabelBounds;
                }
            }

            painter.Graphics.DrawRectangle(GraphicsExtensions.CreatePen(ReportStyle.FaintLine), result);
            GraphicsExtensions.DrawAlignedText(painter.Graphics, labelStyle, result.Center.X, result.Center.Y, label, XStringAlignment.Center, XLineAlignment.Center);

            // Zvýraznění pozice maxima
            if (sequencePen.Width > 0)
            {
                // The peak dot's radius is twice the pen width, and no dot is drawn for zero-width
                // pens.
                var marker = new DotStyle
                {
                  Color = sequencePen.Color,
                  Radius = 2 * sequencePen.Width,
                };
                GraphicsExtensions.DrawDot(painter.Graphics, marker, painter.ToScreenX(time), painter.ToScreenY(value));
            }
        }

        return result;
    }
}

/*
 * Checks, frame by frame, that a tracked person's legs stand so one hides the other as the chosen
 * mode requires, and fails the exercise after repeated bad frames. CheckFrame calls VerifyOneFoot,
 * which classifies the leg pose from hip and ankle points and then measures both legs row by row
 * against the tile mask. Those row measurements go to VerifyOneFootAlphaEdgeAndWidth, with
 * verifyAlphaEdges as a fallback when it fails. Begin resets the shared counters, and GetState
 * reads them; padlock guards both, and CheckFrame writes them under it as well.
 */
using System;
using System.Collections.Generic;
using Gallabex.BaseDataTypes;

sealed class LegPositionValidator : IFrameRule
{
    public enum LegViewMode
    {
        LeftLegHidesRightLeg,
        RightLegHidesLeftLeg,
        LeftOrRight
    }

    public sealed class ValidationState
    {
        public bool IsValid;
        public double FailureRatio;
        public double Confidence;
    }

    private readonly LegViewMode mode;
    /// <summary>
    /// Placement handed to ExerciseEvaluator.ClassifyFrame by ref on every frame, so each
    /// classification can update it for the next; Begin replaces it.
    /// </summary>
    private Placement lastPlacement;
    private readonly bool extensions;
    /// <summary>
    /// Count of consecutive failed frames, capped at failureThreshold; any passing frame resets it
    /// to zero.
    /// </summary>
    private int failures = 0;
    /// <summary>Hips, knees and ankles, whose image points outline the legs.</summary>
    private static readonly IEnumerable<int> legPointIds = new[] { 12, 13, 14, 16, 17, 18 };
    /// <summary>Hips and ankles, which ClassifyFrame reads.</summary>
    private static readonly IEnumerable<int> framePointIds = new[] { 12, 14, 16, 18 };
    private readonly object padlock = new object();
    private bool lastFrameResult = true;
    /// <summary>
    /// Smallest inner/outer distance ratio from the last measured frame; stays 1 unless extensions
    /// is on.
    /// </summary>
    private double xFactor = 1;
    private const int failureThreshold = 3;

    public LegPositionValidator(LegViewMode mode, bool extensions = false, bool xFactorAnalysis = false) {
        this.mode = mode;
        this.extensions = extensions;
    }

    /// <summary>
    /// Copies the three shared values under the lock so they stay consistent with each other.
    /// FailureRatio runs from 0 to 1, for example 2 failures give 2 / 3 ≈ 0.67.
    /// </summary>
    public ValidationState GetState() {
        lock (padlock) {
            return new ValidationState {
                IsValid = lastFrameResult,
                FailureRatio = failures / (double)failureThreshold,
                Confidence = xFactor
            };
        }
    }

    /// <summary>
    /// Resets every shared value to its passing state, so a new placement starts with no failures
    /// counted.
    /// </summary>
    void IFrameRule.Begin(Placement p) {
        lock (padlock) {
            lastPlacement = p;
            failures = 0;
            lastFrameResult = true;
            xFactor = 1;
        }
    }

    ExerciseResult IFrameRule.CheckFrame(TrackingSession session) {
        bool result = VerifyOneFoot(session, ref lastPlacement, out ExerciseEvaluator.SideKind side, out double xFactor);
        bool thresholdOk = true;

        lock (padlock) {
            lastFrameResult = result;

            // A failing frame is tolerated until the count reaches the threshold. With three
            // failing frames in a row, the first two still return Success and the third and any
            // later ones return a failure, until a passing frame resets the count.
            if (result)
                failures = 0;
            else if (failures < failureThreshold) {
                failures++;
                if (failures >= failureThreshold)
                    thresholdOk = false;
            }
            else
                thresholdOk = false;

            this.xFactor = xFactor;
        }

        // The failure reason comes from the side found in this frame; a frame whose rows could not
        // be measured reports None and falls to the default reason.
        if (!thresholdOk) {
            switch (side) {
                case ExerciseEvaluator.SideKind.LeftHidesRight:
                    return ExerciseResult.Failure(ExerciseFailureReason.LeftLegHidesRightLeg);
                case ExerciseEvaluator.SideKind.RightHidesLeft:
                    return ExerciseResult.Failure(ExerciseFailureReason.RightLegHidesLeftLeg);
                case ExerciseEvaluator.SideKind.LegsClosed:
                    throw new NotImplementedException("LegsNearlyClosedNotSpreadApart");
                default:
                    return ExerciseResult.Failure(ExerciseFailureReason.LegsInWrongPosition);
            }
        }
        return ExerciseResult.Success;
    }

    /// <summary>
    /// Returns true (pass) when there is nothing to judge: no session, invalid leg points, or a
    /// pose other than the one the mode expects. Otherwise it measures each image row where both
    /// legs overlap and judges those rows. The out side is the classified pose, or None when no
    /// rows overlap. The out xFactor is the smallest distance ratio found.
    /// </summary>
    private bool VerifyOneFoot(TrackingSession session, ref Placement lastGoodPlacement, out ExerciseEvaluator.SideKind side, out double xFactor) {
        xFactor = 1;
        if (session == null) {
            side = ExerciseEvaluator.SideKind.None;
            return true;
        }
        if (!TrackingPointChecks.AllPointsValid(session.GetPrimaryStore(), legPointIds)) {
            side = ExerciseEvaluator.SideKind.None;
            return true;
        }

        // Only hips and ankles feed the classification; knees and feet are read below for the row
        // geometry.
        side = ExerciseEvaluator.ClassifyFrame(TrackingPointChecks.ReadPoints(session, framePointIds), ref lastGoodPlacement, out _);

        bool sideMatches;
        switch (mode) {
            case LegViewMode.LeftLegHidesRightLeg:
                sideMatches = side == ExerciseEvaluator.SideKind.RightHidesLeft;
                break;
            case LegViewMode.RightLegHidesLeftLeg:
                sideMatches = side == ExerciseEvaluator.SideKind.LeftHidesRight;
                break;
            case LegViewMode.LeftOrRight:
                sideMatches = side == ExerciseEvaluator.SideKind.RightHidesLeft || side == ExerciseEvaluator.SideKind.LeftHidesRight;
                break;
            default:
                throw new NotImplementedException($"Unknown mode: {mode}");
        }
        // A pose that does not match the mode counts as a pass, not a failure.
        if (!sideMatches)
            return true;

        TileView map = session.GetMetricsTracker();
        FixedValue[] mask = map.GetTiles();
        StateSnapshot snapshot = session.GetPrimaryStore();

        Point2D startKnee = snapshot.GetElements()[13];
        Point2D endKnee = snapshot.GetElements()[17];
        Point2D startHip = snapshot.GetElements()[12];
        Point2D endHip = snapshot.GetElements()[16];
        Point2D startAnkle = snapshot.GetElements()[14];
        Point2D endAnkle = snapshot.GetElements()[18];
        // When the foot point is not tracked, the ankle stands in, so the ankle-to-foot segment
        // shrinks to a single point.
        Point2D startFoot = TrackingPointChecks.IsValidState(snapshot.GetTrackStates()[15]) ? snapshot.GetElements()[15] : startAnkle;
        Point2D endFoot = TrackingPointChecks.IsValidState(snapshot.GetTrackStates()[19]) ? snapshot.GetElements()[19] : endAnkle;

        // Each leg spans from mid-thigh (halfway between hip and knee) down to its lowest point.
        // Taking the larger top and the smaller bottom keeps only rows that both legs cover. For
        // example, tops 100 and 110 with bottoms 190 and 180 give rows 110 to 180.
        double startThigh = 0.5 * (startHip.Y + startKnee.Y);
        double endThigh = 0.5 * (endHip.Y + endKnee.Y);
        double startTop = Math.Min(Math.Min(startThigh, startKnee.Y), Math.Min(startAnkle.Y, startFoot.Y));
        double endTop = Math.Min(Math.Min(endThigh, endKnee.Y), Math.Min(endAnkle.Y, endFoot.Y));
        double startBottom = Math.Max(Math.Max(startThigh, startKnee.Y), Math.Max(startAnkle.Y, startFoot.Y));
        double endBottom = Math.Max(Math.Max(endThigh, endKnee.Y), Math.Max(endAnkle.Y, endFoot.Y));
        double top = Math.Max(startTop, endTop);
        double bottom = Math.Min(startBottom, endBottom);

        // Converts image Y to rows of the tile map, and the +1 makes bottomY exclusive. With top
        // 110.4, bottom 180.6 and map.Top 50, this gives topY 60, bottomY 132 and n 72.
        int topY = (int) Math.Round(top) - map.Top;
        int bottomY = (int) Math.Round(bottom) + 1 - map.Top;
        if (topY < 0)
            topY = 0;
        if (bottomY > map.Height)
            bottomY = map.Height;
        // No overlapping rows means the legs cannot be compared, so the frame fails with side
        // None.
        if (bottomY <= topY) {
            side = ExerciseEvaluator.SideKind.None;
            return false;
        }

        int n = bottomY - topY;
        // -1 marks rows no leg segment reaches; filling hip to knee, knee to ankle and ankle to
        // foot in turn gives each covered row the interpolated X of that leg.
        double[] start_pos = new double[n];
        for (int i = 0; i < start_pos.Length; i++)
            start_pos[i] = -1;
        filloutSegment(start_pos, startHip, startKnee, map.Top + topY, n);
        filloutSegment(start_pos, startKnee, startAnkle, map.Top + topY, n);
        filloutSegment(start_pos, startAnkle, startFoot, map.Top + topY, n);
        double[] end_pos = new double[n];
        for (int i = 0; i < end_pos.Length; i++)
            end_pos[i] = -1;
        filloutSegment(end_pos, endHip, endKnee, map.Top + topY, n);
        filloutSegment(end_pos, endKnee, endAnkle, map.Top + topY, n);
        filloutSegment(end_pos, endAnkle, endFoot, map.Top + topY, n);

        int[] widths = new int[n];
        int[] distances_in = new int[n];
        int[] distances_out = new int[n];
        double[] alphaEdges = new double[n];
        int[] bridges = new int[n];

        for (int row = 0; row < n; row++) {
            int fillStart = (int) Math.Round(start_pos[row]);
            int fillEnd = (int) Math.Round(end_pos[row]);
            if (fillStart >= 0 && fillEnd >= 0) {
                if (fillEnd < map.Left)
                    fillEnd = map.Left;
                if (fillStart >= map.Left + map.GetWidth())
                    fillStart = map.Left + map.GetWidth() - 1;
                // The start leg must lie to the right of the end leg with at least one column
                // between them. Rows where the legs touch or cross get -1 entries, and those rows
                // later fail the width check.
                if (fillStart <= fillEnd + 1) {
                    widths[row] = distances_in[row] = distances_out[row] = -1;
                    continue;
                }

                // The mask is row-major with GetWidth columns per row, starting at map.Top; later
                // indexes subtract map.Left to turn image X into a column.
                int offset = (row + topY) * map.GetWidth();
                // Outer silhouette edges: findBlackButtockLeft scans right from the start leg, and
                // findBlackButtockRight scans left from the end leg.
                int leftButtock = findBlackButtockLeft(map, mask, offset, fillStart);
                int rightButtock = findBlackButtockRight(map, mask, offset, fillEnd);
                // An invalid tile between the legs is a gap; when one is found, its valid
                // neighbours bound it. For example, a gap over columns 104–106 gives 107 and 103,
                // and so a width of 4.
                int middlePoint = findBlackButtockMiddle(map, mask, offset, fillStart, fillEnd);
                int messedMiddle = 0, messedBridging = 0;
                if (middlePoint != -1) {
                    messedMiddle = findMessedMiddleRight(map, mask, offset, leftButtock, middlePoint);
                    messedBridging = findMessedMiddleLeft(map, mask, offset, rightButtock, middlePoint);
                    widths[row] = messedMiddle - messedBridging;
                }

                // The peak search runs from the gap edge, or from the end leg when no gap exists,
                // across to the start leg, and records the peak-to-trough depth for the row in
                // alphaEdges.
                int peak;
                switch (side) {
                    case ExerciseEvaluator.SideKind.RightHidesLeft:
                        findPeakUpward(map, mask, offset, middlePoint != -1 ? messedMiddle : fillEnd, fillStart,
                            leftButtock, out bridges[row], out peak, out alphaEdges[row]);
                        break;

                    case ExerciseEvaluator.SideKind.LeftHidesRight:
                        findPeakDownward(map, mask, offset, middlePoint != -1 ? messedBridging : fillStart, fillEnd,
                            rightButtock, out bridges[row], out peak, out alphaEdges[row]);
                        break;

                    default:
                        throw new NotImplementedException($"Unknown mode: {mode}");
                }

                // With neither a gap nor a peak, the row cannot be measured. A peak without a gap
                // serves as both inner edges, and widths keeps its default 0.
                if (peak == -1) {
                    if (middlePoint == -1) {
                        widths[row] = distances_in[row] = distances_out[row] = -1;
                    }
                    else {
                        distances_in[row] = leftButtock - messedMiddle;
                        distances_out[row] = messedBridging - rightButtock;
                    }
                }
                else {
                    if (middlePoint == -1) {
                        messedMiddle = messedBridging = peak;
                    }
                    distances_in[row] = leftButtock - messedMiddle;
                    distances_out[row] = messedBridging - rightButtock;
                }
            }
        }

        // Any unmeasured row, or an unbalanced narrow row, fails this check. The fallback then
        // judges only the rows from the hidden leg's thigh or knee down to its ankle, using
        // alphaEdges depth.
        bool AlphaEdgeAndWidthResult = VerifyOneFootAlphaEdgeAndWidth(distances_in, distances_out, widths, out var goodLines, out xFactor, out double[] localXFactors);

        if (!AlphaEdgeAndWidthResult) {
            double knee, hip, ankle;
            switch (side) {
                case ExerciseEvaluator.SideKind.RightHidesLeft:
                    knee = startKnee.Y;
                    hip = startHip.Y;
                    ankle = startAnkle.Y;
                    break;
                case ExerciseEvaluator.SideKind.LeftHidesRight:
                    knee = endKnee.Y;
                    hip = endHip.Y;
                    ankle = endAnkle.Y;
                    break;
                default:
                    throw new NotImplementedException($"Unknown mode: {mode}");
            }

            // Starts at mid-thigh when the hip lies above the knee in the image, and otherwise at
            // the knee.
            double middleY;
            if (hip < knee)
                middleY = 0.5 * (knee + hip);
            else
                middleY = knee;
            int fromRow = (int)Math.Round(middleY) - topY - map.Top;
            int toRow = (int)Math.Round(ankle) - topY - map.Top;
            // Widens every run of bad rows by two rows on each side, so rows next to a bad row
            // cannot pass on width alone.
            spreadValue(goodLines, false, 2, 2);
            AlphaEdgeAndWidthResult = verifyAlphaEdges(alphaEdges, fromRow, toRow, goodLines);
        }
        return AlphaEdgeAndWidthResult;
    }

    /// <summary>
    /// Makes two passes over the array. The forward pass copies value into the `before` entries
    /// ahead of each run, and the backward pass copies it into the `after` entries behind each run.
    /// For example, [T,T,T,F,T,T,T,T] with value F and 2, 2 becomes [T,F,F,F,F,F,T,T].
    /// </summary>
    private void spreadValue(bool[] lines, bool value, int before, int after) {
        for (int i = 0; i < lines.Length; i++) {
            if (lines[i] == value) {
                int first = i - before;
                if (first < 0)
                    first = 0;
                for (int j = first; j < i; j++)
                    lines[j] = value;
                for (; i < lines.Length; i++) {
                    if (lines[i] != value)
                        break;
                }
            }
        }

        int k = lines.Length;
        while (k-- > 0) {
            if (lines[k] == value) {
                int last = k + after;
                if (last >= lines.Length)
                    last = lines.Length - 1;
                for (int j = k + 1; j <= last; j++)
                    lines[j] = value;
                while (k-- > 0) {
                    if (lines[k] != value)
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Clamps the row range to the array and fails if it holds fewer than two rows. A row is weak
    /// when it is bad and its depth is under 20. Up to four weak rows in a row are allowed, and the
    /// fifth fails the check; any row that is not weak resets the run.
    /// </summary>
    private static bool verifyAlphaEdges(double[] alphaEdges, int fromRow, int toRow, bool[] goodLines) {
        if (fromRow < 0)
            fromRow = 0;
        if (toRow >= alphaEdges.Length)
            toRow = alphaEdges.Length - 1;
        if (toRow <= fromRow)
            return false;

        bool result = true;
        int weakRows = 0;
        for (int row = fromRow; row <= toRow; row++) {
            if (!goodLines[row] && alphaEdges[row] < 20) {
                weakRows++;
                if (weakRows <= 4)
                    continue;
                result = false;
                break;
            }
            weakRows = 0;
        }
        return result;
    }

    /// <summary>
    /// A row with any negative measure fails and is marked bad in goodLines. The returned
    /// alphaRatio is the minimum ratio, and it only drops below 1 when extensions is on.
    /// </summary>
    private bool VerifyOneFootAlphaEdgeAndWidth(int[] distancesIn, int[] distancesOut, int[] widths, out bool[] goodLines, out double alphaRatio, out double[] localXFactors) {
        bool result = true;
        bool[] lines = new bool[distancesIn.Length];
        for (int i = 0; i < lines.Length; i++)
            lines[i] = true;
        localXFactors = null;
        double minimumRatio = 1;

        for (int row = 0; row < distancesIn.Length; row++) {
            int inner = distancesIn[row];
            int outer = distancesOut[row];
            int width = widths[row];
            if (inner < 0 || outer < 0 || width < 0) {
                result = false;
                lines[row] = false;
            }
            else {
                double ratio = 1;
                // Balance is tested only on rows with no gap and clear room on both sides. Inner
                // 10 and outer 4 fail, because 10 > 2 × 4, and give a ratio of 0.4.
                if (width < 2 && inner > 1 && outer > 1) {
                    if (inner > 2 * outer || outer > 2 * inner) {
                        result = false;
                        lines[row] = false;
                    }
                    if (inner > outer)
                        ratio = (double)outer / (double)inner;
                    else
                        ratio = (double)inner / (double)outer;
                }
                if (extensions && ratio < minimumRatio)
                    minimumRatio = ratio;
            }
        }
        goodLines = lines;
        alphaRatio = minimumRatio;
        return result;
    }

    /// <summary>
    /// Returns the position of the highest valid value in columns from..to, then the lowest valid
    /// value from just past that peak up to limit. Values not above 0 never become a peak; with no
    /// peak, all outputs are -1 and depth is 0.
    /// </summary>
    private static void findPeakUpward(TileView map, FixedValue[] mask, int offset, int from, int to, int limit, out int trough, out int peak, out double depth) {
        int peakPos = -1;
        int peakValue = 0;
        for (int x = from; x <= to; x++) {
            FixedValue value = mask[offset + x - map.Left];
            if (value.IsValid && value.Thousandths > peakValue) {
                peakValue = value.Thousandths;
                peakPos = x;
            }
        }
        if (peakPos == -1) {
            depth = 0;
            peak = -1;
            trough = -1;
            return;
        }

        int troughPos = peakPos;
        int troughValue = peakValue;
        for (int x = peakPos + 1; x <= limit; x++) {
            FixedValue value = mask[offset + x - map.Left];
            if (value.IsValid && value.Thousandths < troughValue) {
                troughValue = value.Thousandths;
                troughPos = x;
            }
        }
        depth = peakValue - troughValue;
        peak = peakPos;
        trough = troughPos;
    }

    /// <summary>
    /// Mirror of findPeakUpward: the peak is searched from `from` down to `to`, then the trough
    /// from just left of the peak down to limit.
    /// </summary>
    private static void findPeakDownward(TileView map, FixedValue[] mask, int offset, int from, int to, int limit, out int trough, out int peak, out double depth) {
        int peakPos = -1;
        int peakValue = 0;
        for (int x = from; x >= to; x--) {
            FixedValue value = mask[offset + x - map.Left];
            if (value.IsValid && value.Thousandths > peakValue) {
                peakValue = value.Thousandths;
                peakPos = x;
            }
        }
        if (peakPos == -1) {
            depth = 0;
            trough = -1;
            peak = -1;
            return;
        }

        int troughPos = peakPos;
        int troughValue = peakValue;
        for (int x = peakPos - 1; x >= limit; x--) {
            FixedValue value = mask[offset + x - map.Left];
            if (value.IsValid && value.Thousandths < troughValue) {
                troughValue = value.Thousandths;
                troughPos = x;
            }
        }
        depth = peakValue - troughValue;
        peak = peakPos;
        trough = troughPos;
    }

    /// <summary>
    /// Probes outward from the centre, alternating sides, for the first invalid tile strictly
    /// between the legs. With fillStart 110 and fillEnd 100 it tries 105, 106, 104, 107, 103, 108,
    /// 102, 109 and 101, and it returns -1 if none is invalid.
    /// </summary>
    private static int findBlackButtockMiddle(TileView map, FixedValue[] mask, int offset, int fillStart, int fillEnd) {
        int middlePoint = -1;
        int center = (fillStart + fillEnd) / 2;
        for (int i = 0; i < fillStart - fillEnd - 1; i++) {
            int step = (i + 1) / 2;
            int sign = (i & 1) != 0 ? 1 : -1;
            int x = center + sign * step;
            if (!mask[offset + x - map.Left].IsValid) {
                middlePoint = x;
                break;
            }
        }
        return middlePoint;
    }

    /// <summary>
    /// Scans right from fillStart for an invalid tile followed by 15 more, or one whose run reaches
    /// the map edge. It returns that column as an image X, or the last column if no such run is
    /// found.
    /// </summary>
    private static int findBlackButtockLeft(TileView map, FixedValue[] mask, int offset, int fillStart) {
        int x = fillStart - map.Left;
        while (++x < map.GetWidth()) {
            int index = offset + x;
            if (!mask[index].IsValid) {
                int k = 1;
                for (; k < 16; k++) {
                    if (x + k >= map.GetWidth()) {
                        k = 16;
                        break;
                    }
                    if (mask[index + k].IsValid)
                        break;
                }
                if (k == 16)
                    break;
            }
        }
        if (x >= map.GetWidth())
            x = map.GetWidth() - 1;
        return x + map.Left;
    }

    /// <summary>
    /// Scans left from fillEnd for an invalid tile preceded by 15 more, or one whose run reaches
    /// column 0. It returns that column as an image X, or column 0 if no such run is found.
    /// </summary>
    private static int findBlackButtockRight(TileView map, FixedValue[] mask, int offset, int fillEnd) {
        int x = fillEnd - map.Left;
        while (x-- > 0) {
            int index = offset + x;
            if (!mask[index].IsValid) {
                int k = 1;
                for (; k < 16; k++) {
                    if (x < k) {
                        k = 16;
                        break;
                    }
                    if (mask[index - k].IsValid)
                        break;
                }
                if (k == 16)
                    break;
            }
        }
        if (x < 0)
            x = 0;
        return x + map.Left;
    }

    /// <summary>
    /// Walks right from the gap to the first valid tile, stopping at boundary; the result is always
    /// at least middlePoint + 1.
    /// </summary>
    private static int findMessedMiddleRight(TileView map, FixedValue[] mask, int offset, int boundary, int middlePoint) {
        int limit = boundary - map.Left;
        int x = middlePoint - map.Left;
        while (++x < limit) {
            if (mask[offset + x].IsValid)
                break;
        }
        return x + map.Left;
    }

    /// <summary>
    /// Walks left from the gap to the first valid tile, stopping at boundary; the result is always
    /// at most middlePoint - 1.
    /// </summary>
    private static int findMessedMiddleLeft(TileView map, FixedValue[] mask, int offset, int boundary, int middlePoint) {
        int limit = boundary - map.Left;
        int x = middlePoint - map.Left;
        while (--x > limit) {
            if (mask[offset + x].IsValid)
                break;
        }
        return x + map.Left;
    }

    /// <summary>
    /// Rows are relative to firstRow; segments that run upward are skipped, and the parts outside
    /// 0..n-1 are clipped. Rows shared by two segments, such as the knee row, keep the value
    /// written last.
    /// </summary>
    private void filloutSegment(double[] positions, Point2D from, Point2D to, int firstRow, int n) {
        int startRow = (int)Math.Round(from.Y) - firstRow;
        int endRow = (int)Math.Round(to.Y) - firstRow;
        if (endRow < startRow)
            return;
        if (startRow < 0)
            startRow = 0;
        if (startRow >= n)
            return;
        if (endRow < 0)
            return;
        if (endRow >= n)
            endRow = n - 1;
        if (startRow == endRow) {
            positions[startRow] = from.X;
            return;
        }
        for (int row = startRow; row <= endRow; row++) {
            // Linear interpolation of X along the segment: from (200,100) to (210,120) with
            // firstRow 100, row 10 gets 200 + 10 × 10 / 20 = 205.
            positions[row] = from.X + (firstRow + row - from.Y) * (to.X - from.X) / (to.Y - from.Y);
        }
    }

    /// <summary>
    /// This rule gives its verdict only frame by frame, so the final result is always Success.
    /// </summary>
    ExerciseResult IFrameRule.GetFinalResult() {
        return ExerciseResult.Success;
    }
}

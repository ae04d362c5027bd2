/*
 * Keeps the three most recent 16-bit frames and, on each Update, scores every interior pixel of
 * the middle frame with a 3x3 spatial high-pass, a three-frame temporal high-pass, or both,
 * optionally smoothing the score over time. Scores are summed into rectangular regions whose
 * layout comes from a persisted setting, and each region is graded by the share of valid pixels
 * above the sensitivity cutoff or by their RMS. DetectMotion runs a hysteresis counter over the
 * grades, and the result is published under a lock for GetLatestFrame. Settings are static, shared
 * by all instances and guarded by locking the settings store. PushFrame must come before Update,
 * since it supplies both the frames and the property map.
 */
using System;
using System.Collections.Generic;

internal sealed partial class RegionTracker
{
    /// <summary>
    /// Dimensions of the buffered frames; when PushFrame sees either change, it reallocates every
    /// per-pixel buffer.
    /// </summary>
    private int _imageWidth, _imageHeight;
    private Dictionary<int, Point2D> _properties;
    /// <summary>
    /// Frame history: slot 0 is the oldest and slot 2 the newest. PushFrame shifts the slots down
    /// by one.
    /// </summary>
    private ushort[][] _lastFrames;
    /// <summary>
    /// Count of filled history slots, capped at 3; HPFilter produces nothing until it reaches 3.
    /// </summary>
    private int _frameCount;
    /// <summary>
    /// Per-pixel score buffer that is reused across frames, so temporal smoothing can blend with
    /// the previous frame's value.
    /// </summary>
    private double[] _frameProcessed;
    /// <summary>
    /// Per-pixel flag set where _frameProcessed holds a score for this frame; it also decides
    /// whether smoothing may blend.
    /// </summary>
    private bool[] _mask;
    /// <summary>
    /// Stamped into each FrameState and incremented even when Update publishes nothing; Reset
    /// leaves it alone.
    /// </summary>
    private long _frameIndex;
    /// <summary>
    /// Latest published analysis; it is only read or written while holding LastFrameAnalysisLock.
    /// </summary>
    private FrameState LastFrameAnalysis;
    /// <summary>
    /// Settled state returned by DetectMotion; it changes only when the counter reaches 0 or
    /// ThresholdMax, and stays Unknown until then.
    /// </summary>
    private TrackState _lastAnalysis;
    /// <summary>
    /// Ids of regions rejected on the frame where the counter last hit zero; set to null when it
    /// hits the maximum.
    /// </summary>
    private HashSet<RegionId> badTreeBranches;
    readonly object LastFrameAnalysisLock = new object();
    /// <summary>
    /// Hysteresis counter kept in the range 0 to ThresholdMax; it starts at ThresholdDefault, which
    /// is 8.
    /// </summary>
    private int Threshold = ThresholdDefault();

    public RegionTracker()
    {
        Reset();
    }

    /// <summary>
    /// Static initializers run in textual order, so this store exists before the loads below. Its
    /// lock guards all five cached settings.
    /// </summary>
    private static RegistrySettingsStore SettingsStore = new RegistrySettingsStore(StringTable.Resolve(1922772315), true);
    /// <summary>
    /// Each setting is loaded once with a default; the setters below update the cached value and
    /// write it back.
    /// </summary>
    private static double SensitivityValue = SettingsStore.LoadValue(12d, "Sensitivity");
    private static FilterMode AggressivenessValue = SettingsStore.LoadEnumValue<FilterMode>(FilterMode.Default, "Aggressiveness");
    private static bool RejectionFiltOrOnlyValue = SettingsStore.LoadValue(false, "RejectionFiltOrOnly");
    private static RegionLayout RejFiltModeValue = SettingsStore.LoadEnumValue<RegionLayout>(RegionLayout.Combo, "RejFiltMode");
    private static ThresholdMode NoiseMethodValue = SettingsStore.LoadEnumValue<ThresholdMode>(ThresholdMode.BadPercent, "NoiseMethod");

    /// <summary>
    /// Upper bound of the hysteresis counter and the denominator of the published confidence.
    /// </summary>
    private static int ThresholdMax = 12;

    /// <summary>
    /// 3x3 kernel applied in row-major order, matching the offsets HPFilter builds. The weights sum
    /// to zero, so a flat patch scores 0.
    /// </summary>
    private static readonly int[] LNFilter = new int[]
    {
       1, -2, 1,
       -2, 4, -2,
       1,-2, 1
    };
    /// <summary>
    /// Second difference over the oldest, middle and newest samples of one pixel. It sums to zero,
    /// so a pixel that is constant over time scores 0.
    /// </summary>
    private static readonly int[] LPFilter = new int[] {
      -1, 2, -1};

    public static double GetThreshold()
    {
        // Each getter and setter locks the same store object, so a read never interleaves with a
        // write and its save.
        lock (SettingsStore) return SensitivityValue;
    }

    public static void SetThreshold(double value)
    {
        lock (SettingsStore) { SensitivityValue = value; SettingsStore.SaveValue(value, "Sensitivity"); }
    }

    public static FilterMode GetFilter()
    {
        lock (SettingsStore) return AggressivenessValue;
    }

    public static void SetFilter(FilterMode value)
    {
        lock (SettingsStore) { AggressivenessValue = value; SettingsStore.SaveStructValue<FilterMode>(value, "Aggressiveness"); }
    }

    public static bool IsTemporalEnabled()
    {
        lock (SettingsStore) return RejectionFiltOrOnlyValue;
    }

    public static void SetTemporalEnabled(bool value)
    {
        lock (SettingsStore) { RejectionFiltOrOnlyValue = value; SettingsStore.SaveValue(value, "RejectionFiltOrOnly"); }
    }

    public static RegionLayout GetLayout()
    {
        lock (SettingsStore) return RejFiltModeValue;
    }

    public static void SetLayout(RegionLayout value)
    {
        lock (SettingsStore) { RejFiltModeValue = value; SettingsStore.SaveStructValue<RegionLayout>(value, "RejFiltMode"); }
    }

    public static ThresholdMode GetMode()
    {
        lock (SettingsStore) return NoiseMethodValue;
    }

    public static void SetMode(ThresholdMode value)
    {
        lock (SettingsStore) { NoiseMethodValue = value; SettingsStore.SaveStructValue<ThresholdMode>(value, "NoiseMethod"); }
    }

    /// <summary>
    /// Nulling the history makes the next PushFrame reallocate the buffers, which also drops the
    /// smoothing state. The counter returns to its default, while _frameIndex and badTreeBranches
    /// keep their values.
    /// </summary>
    public void Reset()
    {
        _lastFrames = null;
        _frameCount = 0;
        _lastAnalysis = TrackState.Unknown;
        Threshold = ThresholdDefault();
        lock (LastFrameAnalysisLock)
        {
            LastFrameAnalysis = null;
        }
    }
    /// <summary>
    /// Same effect as Reset.
    /// </summary>
    public void ClearState()
    {
        Reset();
    }
    /// <summary>
    /// The new slots start null, and _frameCount restarts at 0, so HPFilter waits for three fresh
    /// pushes. The new score and flag arrays start at zero and false.
    /// </summary>
    private void SetupInternalArrays()
    {
        _lastFrames = new ushort[3][];
        _frameCount = 0;
        _frameProcessed = new double[_imageWidth * _imageHeight];
        _mask = new bool[_imageWidth * _imageHeight];
    }


    /// <summary>
    /// Returns the oldest buffered frame, the one the next PushFrame shifts out, when the
    /// dimensions match and that slot is filled. Otherwise it returns a new zeroed array.
    /// </summary>
    public ushort[] GetHistoryBuffer(int width, int height)
    {
        if (_lastFrames == null || width != _imageWidth || height != _imageHeight || _lastFrames[0] == null)
            return new ushort[width * height];
        return _lastFrames[0];
    }

    /// <summary>
    /// A dimension change reallocates the buffers first, so frames of different sizes never sit in
    /// the history together. For example, after pushing A, B and C the slots hold A, B, C; pushing
    /// D leaves B, C, D. The property map is replaced on every call.
    /// </summary>
    public void PushFrame(Dictionary<int, Point2D> properties, ushort[] img, int width, int height)
    {
        if (_lastFrames == null || width != _imageWidth || height != _imageHeight)
        {
            _imageWidth = width;
            _imageHeight = height;

            SetupInternalArrays();
        }

        _properties = properties;
        for (var i = 1; i < 3; i++)
        {
            _lastFrames[i - 1] = _lastFrames[i];
        }
        _lastFrames[2] = img;
        if (_frameCount < 3) _frameCount++;
    }

    /// <summary>
    /// Builds and publishes one FrameState. It returns without publishing while fewer than three
    /// frames are held. The published Values and Flags arrays are the tracker's own buffers, so the
    /// next Update overwrites them.
    /// </summary>
    public void Update()
    {
        var analysis = new FrameState();
        // The post-increment happens before the early return, so skipped updates still consume an
        // index.
        analysis.FrameIndex = _frameIndex++;
        analysis.Width = _imageWidth;
        analysis.Height = _imageHeight;
        analysis.Threshold = GetThreshold();

        // Ids receives the middle frame, which is also the intensity source for region
        // classification.
        analysis.Values = HPFilter(out analysis.Ids, out analysis.Flags);
        if (analysis.Values == null)
            return;

        analysis.Regions = CollectRegions(analysis.Values, analysis.Flags, analysis.Ids);
        // A null region array from a failed property lookup is counted as a rejected frame.
        analysis.State = DetectMotion(analysis.Regions, out analysis.Confidence, out analysis.LostIds);

        // The snapshot is fully built before it is swapped in, so readers never see a partial
        // FrameState.
        lock (LastFrameAnalysisLock)
        {
            LastFrameAnalysis = analysis;
        }
    }
    public FrameState GetLatestFrame()
    {
        lock (LastFrameAnalysisLock)
        {
            return LastFrameAnalysis;
        }
    }

    /// <summary>
    /// Scores every pixel except the one-pixel border, so border entries of the score and flag
    /// arrays keep their initial zero and false. The middle frame is the centre, and the oldest and
    /// newest frames are passed as its temporal neighbours.
    /// </summary>
    private double[] HPFilter(out ushort[] smallData, out bool[] smallSensitiveMask)
    {
        if (_frameCount < 3 || _imageWidth < 3 || _imageHeight < 3)
        {
            smallData = null;
            smallSensitiveMask = null;
            return null;
        }

        var result = _frameProcessed;
        var boolResult = _mask;
        var imageWidth = _imageWidth;
        var LastFrames0 = _lastFrames[0];
        var LastFrames1 = _lastFrames[1];
        var LastFrames2 = _lastFrames[2];

        // Offsets of the 3x3 neighbourhood in row-major order, matching the LNFilter weights.
        var nei = new[] { -imageWidth - 1, -imageWidth, -imageWidth + 1, -1, 0, 1, imageWidth - 1, imageWidth, imageWidth + 1 };
        var filterMode = GetFilter();
        var temporalEnabled = IsTemporalEnabled();

        int position;
        double value;
        for (var y = 1; y < _imageHeight - 1; y++)
        {
            for (var x = 1; x < imageWidth - 1; x++)
            {
                var f = 0;
                var anyNull = false;
                var spacialValue = 0.0;
                var spacialValid = false;
                var hpOutValue = 0.0;
                var hpOutValid = false;
                CalcMotion(LastFrames1, LastFrames0, LastFrames2, x, y, imageWidth, nei,
                    ref f, ref anyNull, ref spacialValue, ref spacialValid, ref hpOutValue, ref hpOutValid);

                position = x + y * imageWidth;

                // The validity test follows the filter that will be used: the temporal flag in
                // TemporalOnly mode, otherwise the spatial flag.
                var valid = filterMode != FilterMode.TemporalOnly ? spacialValid : hpOutValid;
                // CalcMotion sets anyNull only when the centre pixel is nonzero, so zero pixels
                // are never scored.
                if (anyNull && valid)
                {
                    switch (filterMode)
                    {
                        case FilterMode.SpacialOnly:
                            value = spacialValue;
                            break;
                        case FilterMode.TemporalOnly:
                            value = hpOutValue;
                            break;
                        default:
                            // When both filters are valid, the score is 1.414 times the smaller of
                            // the two. For example, spatial 30 and temporal 10 give 14.14. Without
                            // a temporal value, the spatial score is used alone.
                            value = hpOutValid ? 1.414 * Math.Min(spacialValue, hpOutValue) : spacialValue;
                            break;
                    }

                    // Blends 70% of the previous score with 30% of the new one only when this
                    // pixel was also scored last frame. For example, 20 then 10 gives 17.
                    if (temporalEnabled && boolResult[position])
                    {
                        result[position] = result[position] * 0.7 + 0.3 * value;
                    }
                    else
                    {
                        result[position] = value;
                        boolResult[position] = true;
                    }
                }
                else
                {
                    // Clearing the flag restarts smoothing on the next frame and makes
                    // ClassifyRegionNoise skip this pixel's score.
                    boolResult[position] = false;
                }
            }
        }
        smallData = LastFrames1;
        smallSensitiveMask = boolResult;
        return result;
    }

    /// <summary>
    /// SmallRegions grades 20x20 tiles, each against its 3x3 block of tiles. Combo returns graded
    /// 7x7 tiles without their outer ring, followed by the four property-derived bands. Any other
    /// layout returns the bands alone, graded by noise. It returns null when the property lookup
    /// fails.
    /// </summary>
    private Region[] CollectRegions(double[] hpf, bool[] smallSensitiveMask, ushort[] small)
    {
        switch (GetLayout())
        {
            case RegionLayout.SmallRegions:
                var smallRegions = CreateSubregions(20, 20, out int smallWidth, out int smallHeight);
                ClassifyRegionNoise(smallRegions, hpf, smallSensitiveMask, small);
                // The arguments are a sharp-pixel minimum of 40 and a window of one tile with step
                // 1, which gives at most nine tiles per window.
                CollectSmallRegions(smallRegions, smallWidth, smallHeight, 40, 1, 1);
                return smallRegions;
            case RegionLayout.Combo:
                var subregions = CreateSubregions(7, 7, out int subregionWidthCount, out int subregionHeightCount);
                ClassifyRegionNoise(subregions, hpf, smallSensitiveMask, small);
                // Tiles are classified before this call, so the bands are built by summing tile
                // statistics rather than by rescanning pixels.
                var majorRegions = CollectMajorRegions(subregions, subregionWidthCount, subregionHeightCount, 0, 7, 0, 7, 9);
                if (majorRegions == null)
                    return null;
                // With false, the bands are only screened for coverage: each ends as AllRejected
                // or SmallNoise.
                RejectRegionsWithPoorNoiseCriteria(majorRegions, false);
                var combined = CollectSubregions(subregions, subregionWidthCount, subregionHeightCount, 40, out int comboWidth, out int comboHeight);
                CollectSubregionCombo(combined, comboWidth, comboHeight, 40);
                var allRegions = new Region[combined.Length + majorRegions.Length];
                Array.Copy(combined, allRegions, combined.Length);
                Array.Copy(majorRegions, 0, allRegions, combined.Length, majorRegions.Length);
                return allRegions;
            case RegionLayout.BigRegions:
            default:
                var regions = ErrorChecking();
                if (regions == null)
                    return null;

                ClassifyRegionNoise(regions, hpf, smallSensitiveMask, small);

                RejectRegionsWithPoorNoiseCriteria(regions, true);

                return regions;
        }
    }

    /// <summary>
    /// Maps each band's pixel bounds to tile indices clamped to the grid, tags every covered tile
    /// with the band's Id, and merges tiles holding at least minCount nonzero pixels. For example,
    /// a band spanning rows 10 to 30 with tile height 7 covers tile rows 1 to 4. A tile covered by
    /// two bands keeps the later band's Id.
    /// </summary>
    private Region[] CollectMajorRegions(Region[] subregions, int subregionWidthCount, int subregionHeightCount, int offsetX, int subregionWidth, int offsetY, int subregionHeight, int minCount)
    {
        var regions = ErrorChecking();
        if (regions == null)
            return null;

        GetThreshold();
        foreach (var region in regions)
        {
            var minX = (int)Math.Max(Math.Round(region.MinX), 0);
            var maxX = (int)Math.Min(Math.Round(region.MaxX) + 1, _imageWidth);
            var minY = (int)Math.Max(Math.Round(region.MinY), 0);
            var maxY = (int)Math.Min(Math.Round(region.MaxY) + 1, _imageHeight);

            var startX = (minX - offsetX) / subregionWidth;
            if (startX < 0) startX = 0;
            var endX = (maxX - offsetX) / subregionWidth;
            if (endX >= subregionWidthCount) endX = subregionWidthCount - 1;
            var startY = (minY - offsetY) / subregionHeight;
            if (startY < 0) startY = 0;
            var endY = (maxY - offsetY) / subregionHeight;
            if (endY >= subregionHeightCount) endY = subregionHeightCount - 1;

            for (var y = startY; y <= endY; y++)
            {
                for (var x = startX; x <= endX; x++)
                {
                    var subregion = subregions[y * subregionWidthCount + x];
                    subregion.Id = region.Id;
                    if (subregion.PixelCount >= minCount)
                    {
                        MergeRegion(region, subregion);
                    }
                }
            }

            // MergeRegion left Intensity as a pixel-weighted sum; this turns it back into a mean,
            // truncated by integer division.
            if (region.PixelCount > 0)
            {
                region.Intensity /= region.PixelCount;
            }
        }
        return regions;
    }

    /// <summary>
    /// Returns a grid two tiles smaller on each axis, dropping the outer ring, so every 3x3 offset
    /// from an inner tile stays inside the input grid. Inner tiles whose own SharpCount is 0 remain
    /// empty regions.
    /// </summary>
    private Region[] CollectSubregions(Region[] regions, int subregionWidthCount, int subregionHeightCount, int minBadCountToReject, out int resultWidthCount, out int resultHeightCount)
    {
        var innerWidth = subregionWidthCount - 2;
        var innerHeight = subregionHeightCount - 2;
        var newList = new Region[innerWidth * innerHeight];
        // The 3x3 block includes offset 0, so the tile itself is merged and votes too.
        var near = new[] { -subregionWidthCount - 1, -subregionWidthCount, -subregionWidthCount + 1, -1, 0, 1, subregionWidthCount - 1, subregionWidthCount, subregionWidthCount + 1 };
        // The sixteen cells of the 5x5 ring around the tile, excluding the 3x3 block.
        var far = new[]
        {
            -2 * subregionWidthCount - 2, -2 * subregionWidthCount - 1, -2 * subregionWidthCount, -2 * subregionWidthCount + 1, -2 * subregionWidthCount + 2,
            -subregionWidthCount - 2, -subregionWidthCount + 2,
            -2, 2,
            subregionWidthCount - 2, subregionWidthCount + 2,
            2 * subregionWidthCount - 2, 2 * subregionWidthCount - 1, 2 * subregionWidthCount, 2 * subregionWidthCount + 1, 2 * subregionWidthCount + 2
        };
        // One vote counter per RegionId value; the array is cleared for each tile.
        var idVotes = new int[5];

        for (var y = 0; y < innerHeight; y++)
        {
            for (var x = 0; x < innerWidth; x++)
            {
                var column = x + 1;
                var row = y + 1;
                var index = column + row * subregionWidthCount;
                var sr = new Region();
                newList[x + y * innerWidth] = sr;
                if (regions[index].SharpCount == 0)
                    continue;

                Array.Clear(idVotes, 0, idVotes.Length);
                MergeNeighbours(sr, regions, index, near, idVotes);
                // The ring is added only when the 3x3 sum is still short of sharp pixels and the
                // tile is at least two cells from every edge. For a grid 10 wide, that means
                // columns 2 to 7.
                if (sr.SharpCount < minBadCountToReject && column >= 2 && column < subregionWidthCount - 2 && row >= 2 && row < subregionHeightCount - 2)
                {
                    MergeNeighbours(sr, regions, index, far, idVotes);
                }

                var bestId = 0;
                var bestVotes = 0;
                // Strict comparison means a tie goes to the lower Id. If no tile voted, the
                // default Id is kept.
                for (var i = 0; i < idVotes.Length; i++)
                {
                    if (idVotes[i] > bestVotes)
                    {
                        bestId = i;
                        bestVotes = idVotes[i];
                    }
                }
                if (bestVotes > 0)
                {
                    sr.Id = (RegionId)bestId;
                }
                if (sr.PixelCount != 0)
                {
                    sr.Intensity /= sr.PixelCount;
                }
            }
        }

        resultWidthCount = innerWidth;
        resultHeightCount = innerHeight;
        return newList;
    }

    /// <summary>
    /// Neighbours with no nonzero pixels are skipped, so they neither add statistics nor vote.
    /// </summary>
    static void MergeNeighbours(Region target, Region[] regions, int index, int[] neighborhood, int[] idVotes)
    {
        foreach (var offset in neighborhood)
        {
            var neighbour = regions[index + offset];
            if (neighbour.PixelCount != 0)
            {
                MergeRegion(target, neighbour);
                idVotes[(int)neighbour.Id]++;
            }
        }
    }

    /// <summary>
    /// The source Intensity is treated as a mean and expanded back to a sum, so the caller must
    /// divide by PixelCount afterwards. The first merge copies the bounds, because the empty
    /// target's zero bounds would otherwise pull the minimums to 0.
    /// </summary>
    static void MergeRegion(Region target, Region source)
    {
        if (target.PixelCount == 0)
        {
            target.MinColumn = source.MinColumn;
            target.MinRow = source.MinRow;
            target.MaxColumn = source.MaxColumn;
            target.MaxRow = source.MaxRow;
            target.Intensity = source.Intensity * source.PixelCount;
            target.PixelCount = source.PixelCount;
            target.SharpCount = source.SharpCount;
            target.SquareSum = source.SquareSum;
            target.StrongCount = source.StrongCount;
            return;
        }

        if (target.MinColumn > source.MinColumn) target.MinColumn = source.MinColumn;
        if (target.MinRow > source.MinRow) target.MinRow = source.MinRow;
        if (target.MaxColumn < source.MaxColumn) target.MaxColumn = source.MaxColumn;
        if (target.MaxRow < source.MaxRow) target.MaxRow = source.MaxRow;

        target.Intensity += source.Intensity * source.PixelCount;
        target.PixelCount += source.PixelCount;
        target.SharpCount += source.SharpCount;
        target.SquareSum += source.SquareSum;
        target.StrongCount += source.StrongCount;
    }

    /// <summary>
    /// Reads six points from the property map by integer key and returns null if any is missing.
    /// From their Y coordinates it builds four full-width horizontal bands, all flagged. For
    /// example, Y values of 100, 180, 200, 220, 300 and 320 give boundaries 147, 195 and 252.
    /// Adjacent bands share their boundary row, because MaxY is treated as inclusive.
    /// </summary>
    Region[] ErrorChecking()
    {
        if (!_properties.TryGetValue(3, out Point2D major))
        {
            return null;
        }

        if (!_properties.TryGetValue(1, out Point2D minor))
        {
            return null;
        }

        if (!_properties.TryGetValue(12, out Point2D radius1))
        {
            return null;
        }

        if (!_properties.TryGetValue(16, out Point2D radius2))
        {
            return null;
        }

        if (!_properties.TryGetValue(15, out Point2D radius3))
        {
            return null;
        }

        if (!_properties.TryGetValue(19, out Point2D radius4))
        {
            return null;
        }

        var imageHeight = _imageHeight;
        var imageWidth = _imageWidth;

        var lowWidth = (int)Math.Round(major.Y);
        // The upper boundary blends the two radius points with the minor point, weighting each
        // radius by a quarter and the minor point by half.
        var highWidth = (int)Math.Round(0.25 * (radius1.Y + radius2.Y) + 0.5 * minor.Y);

        var firstMinorDivider = (lowWidth + highWidth) / 2;

        var minorDividerTop = (int)Math.Round(0.5 * (radius3.Y + radius4.Y));

        var minorDivider = (highWidth + minorDividerTop) / 2;


        var firstMajorDivider = 0;
        var lastMajorDivider = imageWidth - 1;

        var regions = new Region[4];
        regions[0] = new Region { Id = RegionId.BorderTop, MinX = firstMajorDivider, MaxX = lastMajorDivider, MinY = 0, MaxY = firstMinorDivider };
        regions[1] = new Region { Id = RegionId.TopX, MinX = firstMajorDivider, MaxX = lastMajorDivider, MinY = firstMinorDivider, MaxY = highWidth };
        regions[2] = new Region { Id = RegionId.BottomTop, MinX = firstMajorDivider, MaxX = lastMajorDivider, MinY = highWidth, MaxY = minorDivider };
        regions[3] = new Region { Id = RegionId.BorderBottom, MinX = firstMajorDivider, MaxX = lastMajorDivider, MinY = minorDivider, MaxY = imageHeight };

        foreach (var region in regions)
        {
            region.Flagged = true;
        }

        return regions;
    }

    /// <summary>
    /// Tiles the image in row-major order with inclusive bounds, and the last column and row absorb
    /// any remainder. For example, a width of 45 with 20-pixel tiles gives two columns spanning 0
    /// to 19 and 20 to 44.
    /// </summary>
    private Region[] CreateSubregions(int subregionWidth, int subregionHeight, out int smallWidth, out int smallHeight)
    {
        var widthCount = _imageWidth / subregionWidth;
        var heightCount = _imageHeight / subregionHeight;
        smallWidth = widthCount;
        smallHeight = heightCount;

        var regions = new Region[widthCount * heightCount];
        for (var y = 0; y < heightCount - 1; y++)
        {
            for (var x = 0; x < widthCount - 1; x++)
            {
                var region = new Region();
                regions[y * widthCount + x] = region;
                region.MinX = x * subregionWidth;
                region.MaxX = region.MinX + subregionWidth - 1;
                region.MinY = y * subregionHeight;
                region.MaxY = region.MinY + subregionHeight - 1;
            }

            var right = new Region();
            regions[y * widthCount + widthCount - 1] = right;
            right.MinX = (widthCount - 1) * subregionWidth;
            right.MaxX = _imageWidth - 1;
            right.MinY = y * subregionHeight;
            right.MaxY = right.MinY + subregionHeight - 1;
        }

        for (var x = 0; x < widthCount - 1; x++)
        {
            var bottom = new Region();
            regions[(heightCount - 1) * widthCount + x] = bottom;
            bottom.MinX = x * subregionWidth;
            bottom.MaxX = bottom.MinX + subregionWidth - 1;
            bottom.MinY = (heightCount - 1) * subregionHeight;
            bottom.MaxY = _imageHeight - 1;
        }

        var corner = new Region();
        regions[(heightCount - 1) * widthCount + widthCount - 1] = corner;
        corner.MinX = (widthCount - 1) * subregionWidth;
        corner.MaxX = _imageWidth - 1;
        corner.MinY = (heightCount - 1) * subregionHeight;
        corner.MaxY = _imageHeight - 1;
        return regions;
    }

    /// <summary>
    /// Adds each region's statistics from its pixels, treating MaxX and MaxY as inclusive and
    /// clamping to the image. Only nonzero middle-frame pixels count toward PixelCount, mean
    /// Intensity and the row and column bounds. Of those, flagged pixels add to SharpCount and add
    /// their squared score to SquareSum, and pixels above the sensitivity cutoff also add to
    /// StrongCount.
    /// </summary>
    void ClassifyRegionNoise(Region[] regions, double[] hpf, bool[] smallSensitiveMask, ushort[] small)
    {
        var cutoff = GetThreshold();
        foreach (var region in regions)
        {
            var minX = (int)Math.Max(Math.Round(region.MinX), 0);
            var maxX = (int)Math.Min(Math.Round(region.MaxX) + 1, _imageWidth);
            var minY = (int)Math.Max(Math.Round(region.MinY), 0);
            var maxY = (int)Math.Min(Math.Round(region.MaxY) + 1, _imageHeight);

            for (var y = minY; y < maxY; y++)
            {
                for (var x = minX; x < maxX; x++)
                {
                    var index = (y * _imageWidth) + x;
                    var whiteness = small[index];
                    // Zero pixels are skipped entirely; this matches HPFilter, which never scores
                    // them.
                    if (whiteness == 0)
                        continue;

                    if (region.PixelCount == 0)
                    {
                        region.MinColumn = x;
                        region.MaxColumn = x;
                        region.MinRow = y;
                        region.MaxRow = y;
                    }
                    else
                    {
                        if (region.MinColumn > x) region.MinColumn = x;
                        if (region.MaxColumn < x) region.MaxColumn = x;
                        if (region.MinRow > y) region.MinRow = y;
                        if (region.MaxRow < y) region.MaxRow = y;
                    }

                    region.Intensity += whiteness;
                    region.PixelCount++;


                    if (smallSensitiveMask[index])
                    {
                        var badly = hpf[index];
                        region.SquareSum += badly * badly;

                        region.SharpCount++;
                        if (badly > cutoff)
                        {
                            region.StrongCount++;
                        }
                    }
                }
            }

            if (region.PixelCount > 0)
            {
                region.Intensity /= region.PixelCount;
            }
        }
    }

    /// <summary>
    /// "volume" is the bounding-box width plus height of the nonzero pixels. For example, columns
    /// 10 to 59 and rows 0 to 29 give 78, so at least 624 pixels are needed to pass the first test.
    /// The second test rejects a region when more than 4 times volume of its nonzero pixels lack a
    /// score. An empty region falls through to the second test and is rejected with the
    /// partial-overlap kind.
    /// </summary>
    void RejectRegionsWithPoorNoiseCriteria(Region[] regions, bool reject2)
    {
        foreach (var region in regions)
        {
            var volume = region.MaxColumn - region.MinColumn + region.MaxRow - region.MinRow;

            if (region.PixelCount < 8 * volume)  // reject all - too small
            {
                region.Level = RegionLevel.AllRejected;
                region.Kind = RegionKind.AllRejected;
            }
            else if (region.SharpCount <= region.PixelCount - (4 * volume))
            {
                region.Level = RegionLevel.AllRejected;
                region.Kind = RegionKind.AllRejectedPartialOverlap;
            }
            else if (reject2)
            {
                RejectBigSubregion(region);
            }
            else
            {
                region.Level = RegionLevel.SmallNoise;
            }
        }
    }

    /// <summary>
    /// Grades the tiles with enough sharp pixels by noise; all other tiles are accepted whatever
    /// their scores.
    /// </summary>
    void CollectSubregionCombo(Region[] regions, int subregionWidthCount, int subregionHeightCount, int minBadCountToReject)
    {
        for (var y = 0; y < subregionHeightCount; y++)
        {
            for (var x = 0; x < subregionWidthCount; x++)
            {
                var subregion = regions[x + y * subregionWidthCount];
                if (subregion.SharpCount >= minBadCountToReject)
                {
                    RejectBigSubregion(subregion);
                    continue;
                }

                subregion.Level = RegionLevel.AllAccepted;
            }
        }
    }

    /// <summary>
    /// A tile with enough sharp pixels is graded alone, and one with none is accepted. Otherwise
    /// the counts of its window, size tiles each way in steps of volSize and clamped at the grid
    /// edges, are summed. If the sum reaches the minimum, it is graded and the tile takes that
    /// level. The window must fit the nine-slot array; a corner window holds only four tiles.
    /// </summary>
    void CollectSmallRegions(Region[] regions, int smallWidth, int smallHeight, int minBadCountToReject, int size, int volSize)
    {
        for (var y = 0; y < smallHeight; y++)
        {
            for (var x = 0; x < smallWidth; x++)
            {
                var smallRegion = regions[x + y * smallWidth];
                if (smallRegion.SharpCount >= minBadCountToReject)
                {
                    RejectBigSubregion(smallRegion);
                    continue;
                }

                if (smallRegion.SharpCount == 0)
                {
                    smallRegion.Level = RegionLevel.AllAccepted;
                    continue;
                }

                var neighbours = new Region[9];
                var sx = Math.Max(x - size, 0);
                var ex = Math.Min(x + size, smallWidth - 1);
                var sy = Math.Max(y - size, 0);
                var ey = Math.Min(y + size, smallHeight - 1);
                var count = 0;
                for (var ny = sy; ny <= ey; ny += volSize)
                {
                    for (var nx = sx; nx <= ex; nx += volSize)
                    {
                        neighbours[count++] = regions[nx + ny * smallWidth];
                    }
                }

                var rejCount = 0;
                var squareSum = 0.0;
                var cutoffCount = 0;
                for (var i = 0; i < count; i++)
                {
                    var reg = neighbours[i];
                    rejCount += reg.SharpCount;
                    squareSum += reg.SquareSum;
                    cutoffCount += reg.StrongCount;
                }

                if (rejCount >= minBadCountToReject)
                {
                    var volume = new Region { SharpCount = rejCount, SquareSum = squareSum, StrongCount = cutoffCount };
                    RejectBigSubregion(volume);
                    smallRegion.Level = volume.Level;
                }
                else
                {
                    smallRegion.Level = RegionLevel.AllAccepted;
                }
            }
        }
    }

    /// <summary>
    /// In BadPercent mode, more than half of the sharp pixels above the cutoff rejects the region,
    /// and more than a fifth marks SomeNoise. For example, 30 of 100 gives SomeNoise. In NoiseRMS
    /// mode, the RMS of the scores is compared with half the cutoff and with the cutoff itself. For
    /// example, SquareSum 4900 over 100 pixels gives an RMS of 7, which is SomeNoise when the
    /// cutoff is 12.
    /// </summary>
    void RejectBigSubregion(Region region)
    {
        var noiseMethod = GetMode();
        var cutoff = GetThreshold();
        if (noiseMethod == ThresholdMode.BadPercent)
        {
            if (region.StrongCount > 0.5 * region.SharpCount)
            {
                region.Level = RegionLevel.AllRejected;
                return;
            }
            if (region.StrongCount > 0.2 * region.SharpCount)
            {
                region.Level = RegionLevel.SomeNoise;
                return;
            }
            region.Level = RegionLevel.SmallNoise;
        }
        else if (noiseMethod == ThresholdMode.NoiseRMS)
        {
            var rms = Math.Sqrt(region.SquareSum / region.SharpCount);

            if (rms <= 0.5 * cutoff)
            {
                region.Level = RegionLevel.SmallNoise;
                return;
            }

            if (rms <= cutoff)
            {
                region.Level = RegionLevel.SomeNoise;
                return;
            }
            region.Level = RegionLevel.AllRejected;
        }
    }

    static int ThresholdDefault()
    {
        // Integer division happens first: 12 / 6 * 4 = 8.
        return ThresholdMax / 6 * 4;
    }

    /// <summary>
    /// A frame is rejected if the region array is null or empty, or if any region is AllRejected.
    /// An accepted frame raises the counter by 1. A rejected frame lowers it by 2, or by 4 when
    /// more than one region was rejected. The returned state settles only at the bounds, so between
    /// them it keeps the last settled value. For example, from 12 it takes six single-region
    /// rejections, or three multi-region ones, to settle on Rejected.
    /// </summary>
    private TrackState DetectMotion(Region[] Regions, out double threshold, out HashSet<RegionId> lostIds)
    {
        var hasMotion = TrackState.Accepted;
        var rejectedIds = new HashSet<RegionId>();
        var badFrames = 0;

        if (Regions == null || Regions.Length == 0)
        {
            hasMotion = TrackState.Rejected;
        }
        else
        {
            hasMotion = TrackState.Accepted;

            foreach (var r in Regions)
            {
                if (r.Level == RegionLevel.AllRejected)
                {
                    hasMotion = TrackState.Rejected;
                    badFrames++;
                    rejectedIds.Add(r.Id);
                }
            }
        }

        if (hasMotion == TrackState.Accepted)
        {
            if (Threshold + 1 >= ThresholdMax)
            {
                Threshold = ThresholdMax;
                _lastAnalysis = TrackState.Accepted;
                badTreeBranches = null;
            }
            else
            {
                Threshold++;
            }
        }
        else
        {
            var badFrameCount = badFrames > 1 ? 4 : 2;
            if (Threshold - badFrameCount <= 0)
            {
                Threshold = 0;
                _lastAnalysis = TrackState.Rejected;
                badTreeBranches = rejectedIds;
            }
            else
            {
                Threshold -= badFrameCount;
            }
        }

        // The counter is scaled to the range 0 to 1; for example, 6 gives 0.5.
        threshold = Threshold <= 0 ? 0 : Threshold >= ThresholdMax ? 1 : (double)Threshold / ThresholdMax;
        // These ids come from the frame where the state last settled on Rejected, which may be an
        // earlier frame than this one.
        lostIds = badTreeBranches;
        return _lastAnalysis;
    }


    /// <summary>
    /// "last" is the centre frame, and the other two are its temporal neighbours. An early return
    /// leaves the remaining outputs at the values the caller supplied. A zero centre sets nothing;
    /// a zero neighbour invalidates both scores; a zero temporal neighbour invalidates only the
    /// temporal score. For example, a flat 100 patch with a centre of 110, and 100 in both other
    /// frames, gives spatial 30 and temporal 10.
    /// </summary>
    static void CalcMotion(ushort[] last, ushort[] lastPlus1, ushort[] lastPlus2, int x, int y, int imageWidth, int[] neighborhood, ref int numberOfFramesOverThreshold, ref bool anyNull,
        ref double spacialValue, ref bool spacialValid, ref double hpOutValue, ref bool hpOutValid)
    {
        var xyPos = x + (y * imageWidth);

        var value = last[xyPos];
        if (value == 0)
            return;

        numberOfFramesOverThreshold = value;

        anyNull = true;
        foreach (var t in neighborhood)
        {
            if (last[xyPos + t] == 0)
                return;
        }

        var temporal = 0;
        for (var i = 0; i < 9; i++)
        {
            temporal += last[xyPos + neighborhood[i]] * LNFilter[i];
        }

        spacialValue = 0.75 * Math.Abs(temporal);
        spacialValid = true;

        var prev = lastPlus1[xyPos];
        if (prev == 0) return;
        var next = lastPlus2[xyPos];
        if (next == 0) return;

        hpOutValid = true;

        hpOutValue = 0.5 * Math.Abs((prev * LPFilter[0]) + (value * LPFilter[1]) + (next * LPFilter[2]));
    }

    /// <summary>
    /// MinX through MaxY are the assigned area in pixels, with inclusive bounds. MinRow through
    /// MaxColumn bound the nonzero pixels actually found. Intensity is a mean, except in the middle
    /// of a merge, where it is a running sum.
    /// </summary>
    public sealed class Region
    {
        public RegionId Id;
        public double MinX;
        public double MaxX;
        public double MinY;
        public double MaxY;
        public int PixelCount;
        public int MinRow;
        public int MaxRow;
        public int MinColumn;
        public int MaxColumn;
        public int Intensity;
        public int SharpCount;
        public int StrongCount;
        public double SquareSum;
        public RegionLevel Level;
        public RegionKind Kind;
        public bool Flagged;
    }

    public enum ThresholdMode
    {
        BadPercent = 0,
        NoiseRMS = 1,
    }

    public enum FilterMode
    {
        Default = 0,
        TemporalOnly = 1,
        SpacialOnly = 2,
    }

    public enum RegionLayout
    {
        BigRegions = 0,
        SmallRegions = 1,
        Combo = 2,
    }

    /// <summary>
    /// Snapshot published by Update. Values and Flags alias the tracker's buffers, and Ids is the
    /// middle frame array itself.
    /// </summary>
    public sealed class FrameState
    {
        public long FrameIndex;
        public int Width;
        public int Height;
        public double Threshold;
        public ushort[] Ids;
        public double[] Values;
        public bool[] Flags;
        public Region[] Regions;
        public TrackState State;
        public double Confidence;
        public HashSet<RegionId> LostIds;
    }
}

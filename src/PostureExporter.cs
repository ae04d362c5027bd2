/*
 * Smooths the tile grids of an exercise's sets in place. For each set, FilterTiles builds a
 * filtered copy of the tracker view's tiles, and WriteSamples stores that copy back into the same
 * view. Raw values 0 and ushort.MaxValue are never altered and are never counted in an average. A
 * neighbourhood with fewer than five usable values becomes FixedValue.Invalid.
 */
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;

internal static partial class PostureExporter
{
    public static void ProcessKeyExercises(Record record)
    {
        // Single throws unless exactly one exercise has the requested id, so both key exercises
        // must be present once each.
        ProcessExercise(record.Exercises.Single(exercise => exercise.GetExerciseId() == ExerciseId.StandStillFaceView));
        ProcessExercise(record.Exercises.Single(exercise => exercise.GetExerciseId() == ExerciseId.SideBend));
    }

    public static void ProcessExercise(ExerciseRecord exercise)
    {
        foreach (TrackingSession set in exercise.GetSets())
        {
            TileView view = set.GetMetricsTracker();
            FixedValue[] tiles = FilterTiles(view);
            WriteSamples(view, tiles);
        }
    }

    /// <summary>
    /// Each inner tile becomes the trimmed mean of its 3 x 3 neighbourhood; the outermost rows and
    /// columns keep their values. The view itself is not changed.
    /// </summary>
    public static unsafe FixedValue[] FilterTiles(TileView view)
    {
        FixedValue[] source = view.GetTiles();
        FixedValue[] result = (FixedValue[])source.Clone();
        int width = view.GetWidth();
        int height = view.Height;
        // Neighbour offsets are in row-major order: for width 10, index 25 (x 5, y 2) reads 14,
        // 15, 16, 24, 26, 34, 35 and 36; starting x and y at 1 keeps all eight inside the grid.
        int* offsets = stackalloc int[8];
        offsets[0] = -width - 1;
        offsets[1] = -width;
        offsets[2] = -width + 1;
        offsets[3] = -1;
        offsets[4] = 1;
        offsets[5] = width - 1;
        offsets[6] = width;
        offsets[7] = width + 1;
        int* buffer = stackalloc int[9];
        fixed (FixedValue* tiles = source)
        {
            // Each tile is read as one ushort, its raw Thousandths value; reads always come from
            // the unfiltered source, never from results already written.
            ushort* samples = (ushort*)tiles;
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    int index = y * width + x;
                    result[index] = FilterSample(samples, index, offsets, 8, buffer);
                }
            }
        }
        return result;
    }

    private static unsafe FixedValue FilterSample(ushort* samples, int index, int* offsets, int offsetCount, int* buffer)
    {
        ushort center = samples[index];
        if (center == 0 || center == ushort.MaxValue)
        {
            FixedValue unchanged = default(FixedValue);
            unchanged.Thousandths = center;
            return unchanged;
        }

        // The centre sits after the eight neighbours; being neither 0 nor ushort.MaxValue, it
        // stops both skip loops in TrimmedMean inside the buffer.
        buffer[offsetCount] = center;
        for (int i = 0; i < offsetCount; i++)
        {
            buffer[i] = samples[index + offsets[i]];
        }
        return TrimmedMean(buffer, offsetCount + 1);
    }

    private static unsafe void SortAscending(int* values, int count)
    {
        for (int i = 1; i < count; i++)
        {
            for (int j = i; j > 0 && values[j - 1] > values[j]; j--)
            {
                int swap = values[j - 1];
                values[j - 1] = values[j];
                values[j] = swap;
            }
        }
    }

    private static unsafe FixedValue TrimmedMean(int* values, int count)
    {
        SortAscending(values, count);

        int first = 0;
        while (values[first] == 0)
        {
            first++;
        }

        int last = count - 1;
        while (values[last] == ushort.MaxValue)
        {
            last--;
        }

        if (last + 1 - first < 5)
        {
            return FixedValue.Invalid;
        }

        // With 9 usable values trim is 2 and 5 remain, with 8 it is 1 and 6 remain, and 5 or 6
        // values are kept whole.
        int trim = (last + 1 - first - 5) / 2;
        first += trim;
        last -= trim;

        int sum = 0;
        for (int i = first; i <= last; i++)
        {
            sum += values[i];
        }

        int used = last + 1 - first;
        FixedValue result = default(FixedValue);
        // Adding half the count rounds to nearest: 100 to 104 sum to 510, and (510 + 2) / 5 gives
        // 102.
        result.Thousandths = (ushort)((sum + used / 2) / used);
        return result;
    }

    public static void WriteSamples(TileView view, FixedValue[] tiles)
    {
        view.SetTiles(tiles);
    }
}

/*
 * Writes captured record data to binary files. ExportPoints writes the first scan part's marker
 * points as float X, Y pairs. ExportExercise writes every set of an exercise, and ExportFrame
 * writes one set; in both, each set is a ushort index followed by its tile grid. A grid is a
 * four-ushort header, then either every tile value or a run-length form in which runs of invalid
 * tiles become counts. Each export creates or overwrites the target file.
 */
using System.IO;

using Gallabex.CapturedData;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment;

internal sealed class ExerciseExporter
{
    private readonly Record record;

    public ExerciseExporter(Record record)
    {
        this.record = record;
    }

    public void ExportPoints(string path)
    {
        using (var writer = new BinaryWriter(new FileStream(path, FileMode.Create)))
        {
            #region Marker Captures
            var captures = this.record.GetFirstScanPart().GetFormat();
            var size = captures.Primary;
            var markers = captures.GetPoints();
            // The index i walks the point list row by row, reading Height × Width points in
            // row-major order.
            var i = 0;
            for (var n = 0; n < size.Height; n++)
            {
                for (var m = 0; m < size.GetWidth(); m++)
                {
                    var marker = markers[i++];
                    writer.Write((float)marker.X);
                    writer.Write((float)marker.Y);
                }
            }
            #endregion
        }
    }

    public void ExportExercise(ExerciseId exerciseId, string path, bool shallow)
    {
        var tasks = this.record.FindExercise(exerciseId).GetSets();
        using (var writer = new BinaryWriter(new FileStream(path, FileMode.Create)))
        {
            for (var i = 0; i < tasks.Count; i++)
            {
                // The cast keeps the low 16 bits, so a set at index 65536 would be written as 0.
                writer.Write((ushort)i);
                SerializeImage(writer, tasks[i].GetMetricsTracker(), shallow);
            }
        }
    }

    public void ExportFrame(ExerciseId exerciseId, int index, string path, bool shallow)
    {
        var tasks = this.record.FindExercise(exerciseId).GetSets();
        using (var writer = new BinaryWriter(new FileStream(path, FileMode.Create)))
        {
            writer.Write((ushort)index);
            SerializeImage(writer, tasks[index].GetMetricsTracker(), shallow);
        }
    }

    private void SerializeImage(BinaryWriter writer, TileView image, bool shallow)
    {
        // The header holds left, top, width and height, each cast to ushort.
        writer.Write((ushort)image.Left);
        writer.Write((ushort)image.Top);
        writer.Write((ushort)image.GetWidth());
        writer.Write((ushort)image.Height);

        var pixels = image.GetTiles();

        // In shallow form, a run of invalid tiles is written as its count with the high bit set.
        // The run is flushed before the next valid value and again at each row end, so no run
        // spans two rows. For example, the row valid, invalid, invalid, valid is written as v0,
        // 0x8002, v3. The 0xffff marker closes the grid.
        if (shallow)
        {
            ushort cnt = 0;
            var i = 0;
            for (var y = 0; y < image.Height; y++)
            {
                for (var x = 0; x < image.GetWidth(); x++)
                {
                    var pixel = pixels[i++];
                    if (pixel.IsValid)
                    {
                        WritePixelCount(writer, ref cnt);
                        writer.Write(pixel.Thousandths);
                    }
                    else
                    {
                        cnt++;
                    }
                }
                WritePixelCount(writer, ref cnt);
            }
            writer.Write((ushort)0xffff); // end of data
        }
        else
        {
            // In full form, every tile value is written in enumeration order, with no counts and
            // no terminator.
            foreach (var pixel in pixels)
            {
                writer.Write(pixel.Thousandths);
            }
        }
    }

    /// <summary>
    /// Writes nothing when the count is zero, so consecutive valid tiles need no marker. Otherwise
    /// it writes the count with the high bit set and resets it to zero through ref.
    /// </summary>
    private static void WritePixelCount(BinaryWriter writer, ref ushort cnt)
    {
        if (cnt > 0)
        {
            writer.Write((ushort)(cnt | 0x8000));
            cnt = 0;
        }
    }
}

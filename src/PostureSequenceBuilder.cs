/*
 * Builds a frame-by-frame export of one exercise's tracking point positions and writes it as JSON.
 * WriteReport looks the exercise up in the record, and BuildTrackingData drops technical points
 * and keeps only the bundle reports for that exercise that have a non-empty typed range. It then
 * emits one frame per set index covered by some report. Each point's position comes from the first
 * report that shows that point and covers the frame. Culture and position source are settings read
 * while building.
 */
using Gallabex.PostureAssessment;
using Gallabex.BaseDataTypes;
using System.Globalization;
using Gallabex.PostureAssessment.TrackingPoints;
using System;
using System.Collections.Generic;
using Gallabex.CapturedData;
using System.Linq;

internal sealed class PostureSequenceBuilder : JsonExportBase
{
   private readonly AssessmentBundle bundle;
   /// <summary>
   /// Culture only affects the display names written as TrackingPoints.
   /// </summary>
   private CultureInfo culture = CultureExtensions.ToCultureInfo(Language.English);
   /// <summary>
   /// With the default Sensor mode, raw reading values are exported; any other mode transforms them
   /// through the bundle's device info.
   /// </summary>
   private CaptureMode positionSource = CaptureMode.Sensor;

   public PostureSequenceBuilder(Record record, AssessmentBundle bundle)
       : base(record)
   {
      this.bundle = bundle;
   }

   public CultureInfo Culture
   {
      get
      {
         return culture;
      }
      set
      {
         culture = value;
      }
   }

   public CaptureMode GetPositionSource()
   {
      return positionSource;
   }

   public void SetPositionSource(CaptureMode source)
   {
      positionSource = source;
   }

   public void WriteReport(ExerciseId exerciseId, string path)
   {
      TrackingData data = BuildTrackingData(sourceRecord.FindExercise(exerciseId));
      WriteJson(data, path);
   }

   private TrackingData BuildTrackingData(ExerciseRecord exercise)
   {
      TrackingData data = new TrackingData();
      IReadOnlyCollection<TrackingPointType> allPoints = ExerciseTrackingPoints.GetTrackingPoints(exercise.GetExerciseId());
      TrackingPointType[] points = allPoints.Where(point => !PointExclusions.IsTechnicalPoint(point)).ToArray();
      // With no exportable points, the result keeps TrackingPoints and Frames unset.
      if (!ArrayUtil.IsNotEmpty(points))
      {
         return data;
      }

      data.TrackingPoints = points.Select(point => GetPointName(point)).ToArray();
      // Reports for the same exercise are kept only if at least one typed range is non-empty, so
      // purely empty reports never cover any frame.
      ExerciseReportBase[] reports = bundle.GetComponents()
         .Where(report => report.GetExerciseId() == exercise.GetExerciseId()
            && report.GetTypedRecords().Any(range => !range.Value.IsEmpty()))
         .ToArray();
      if (!ArrayUtil.IsNotEmpty(reports))
      {
         return data;
      }

      List<PoseFrame> frames = new List<PoseFrame>();
      // Timestamps are relative to the first set's elapsed time, so the first exported frame
      // starts near zero.
      TimeSpan start = exercise.GetSets()[0].GetElapsed();
      // Set indices double as frame indices; uncovered indices are skipped, so FrameIndex values
      // in the output can have gaps.
      for (int frameIndex = 0; frameIndex < exercise.GetSetCount(); frameIndex++)
      {
         int currentFrame = frameIndex;
         if (!reports.Any(report => CoversFrame(currentFrame, report)))
         {
            continue;
         }

         TrackingSession session = exercise.GetSets()[currentFrame];
         PoseFrame frame = new PoseFrame();
         frame.FrameIndex = currentFrame;
         frame.TimeStampMs = ToMilliseconds(session.GetElapsed() - start);
         // Slots stay null when no report covers the point, the readings list is too short, or the
         // reading is not tracked.
         frame.PointsPositions = new JointPosition?[points.Length];
         for (int i = 0; i < points.Length; i++)
         {
            TrackingPointType point = points[i];
            // When several reports show the point and cover this frame, the earliest one in bundle
            // order wins.
            ExerciseReportBase source = reports.FirstOrDefault(report => report.GetVisibleTrackingPoints().Contains(point) && CoversFrame(currentFrame, report));
            if (source == null)
            {
               continue;
            }

            IReadOnlyList<TrackedValue> readings = source.GetReadings(point);
            // Readings are indexed by frame, so a list with 5 entries yields nothing for frame 5
            // or later.
            if (readings != null && readings.Count > currentFrame)
            {
               TrackedValue reading = readings[currentFrame];
               if (reading.IsTracked())
               {
                  Vector32 position = GetPositionSource() == CaptureMode.Sensor ? reading.Value : bundle.GetDeviceInfo().Apply(reading.Value);
                  frame.PointsPositions[i] = ToPoint3D(position);
               }
            }
         }

         frames.Add(frame);
      }

      data.Frames = frames.ToArray();
      return data;
   }

   private string GetPointName(TrackingPointType point)
   {
      // Uses the enum display name in the current Culture and removes every occurrence of a
      // resolved string table entry.
      return EnumHelper.GetEnumDisplayName(point, Culture).Replace(StringTable.Resolve(1922795229), string.Empty);
   }

   private static int ToMilliseconds(TimeSpan time)
   {
      // Example: an offset of 1234.6 ms rounds to 1235. Math.Round rounds halves to even, so
      // 1234.5 gives 1234.
      return (int)Math.Round(time.TotalMilliseconds);
   }

   private static bool CoversFrame(int frameIndex, ExerciseReportBase report)
   {
      // A report covers a frame when any of its typed ranges contains that index.
      return report.GetTypedRecords().Any(range => range.Value.Contains(frameIndex));
   }
}

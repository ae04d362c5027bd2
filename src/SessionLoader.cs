/*
 * Loads post-processed tracking results for a recorded session into a Record. LoadSession checks
 * that the folder path ends with the record's content key, opens one CSV per exercise, a
 * configuration file and a calibration file, and returns quietly if any of them is missing.
 * ProcessFewSessions parses the configuration XML into a Placement and the calibration into
 * per-tracking-point positions plus a threshold. It then hands each exercise stream to
 * ProcessOneSessionExerciseFile along with the global frame offset of that exercise's first set.
 * The rewritten joint data and the calibration are stored on the record, and LoadSession disposes
 * every opened stream in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment.TrackingPoints;

internal sealed class SessionLoader {
    public static void LoadSession(string pdir, Record record, Logger logger) {
        // The suffix match ignores case because both sides are upper-cased. The path must be
        // strictly longer than the key, so a path equal to the key is ignored.
        if (pdir.Length <= Record.ContentKey.Length || pdir.Substring(pdir.Length - Record.ContentKey.Length).ToUpper() != Record.ContentKey.ToUpper()) {
            return;
        }

        // Every file except the calibration file is named by appending a fixed suffix to this base
        // name, for example baseName + "_squat.csv".
        string baseName = pdir.Substring(0, pdir.Length - Record.ContentKey.Length);
        var filenames = new Dictionary<ExerciseId, string>() {
            { ExerciseId.StandStillFaceView, "_stand_still.csv" },
            { ExerciseId.SideBend, "_side_bend.csv" },
            { ExerciseId.BalanceLeftLeg, "_balance_left_leg.csv" },
            { ExerciseId.BalanceRightLeg, "_balance_right_leg.csv" },
            { ExerciseId.Squat, "_squat.csv" },
            { ExerciseId.SquatLeft, "_squat_left.csv" },
            { ExerciseId.SquatRight, "_squat_right.csv" },
        };

        var configurationName = "_bidirectional_post_processing_configuration.csv";
        var calibrationName = "_bidirectional_post_processing.calib";

        var exerciseFiles = new Dictionary<ExerciseId, Stream>();
        Stream configurationFileStream = null;
        Stream calibrationFileStream = null;

        try {
            try {
                // All seven exercise files are required. At the first missing one the method
                // returns, and the outer finally disposes the streams already opened.
                foreach (var kv in filenames) {
                    var exercise1Name = baseName + kv.Value;
                    if (!File.Exists(exercise1Name)) {
                        return;
                    }
                    var exerciseStream = File.OpenRead(exercise1Name);
                    exerciseFiles[kv.Key] = exerciseStream;
                }

                var configurationFile = baseName + configurationName;
                if (!File.Exists(configurationFile)) {
                    return;
                }
                configurationFileStream = File.OpenRead(configurationFile);

                // The calibration file lives in the directory part of baseName and has no
                // base-name prefix. For example, "C:\rec\s1" gives
                // "C:\rec\_bidirectional_post_processing.calib". Only a backslash counts as a
                // separator, so with none the bare file name is used relative to the current
                // directory.
                var last = baseName.LastIndexOf('\\');

                string serialFromCalibrationFile;
                if (last != -1) {
                    serialFromCalibrationFile = baseName.Substring(0, last + 1) + calibrationName;
                }
                else {
                    serialFromCalibrationFile = calibrationName;
                }

                if (!File.Exists(serialFromCalibrationFile)) {
                    return;
                }

                calibrationFileStream = File.OpenRead(serialFromCalibrationFile);
            }
            catch (Exception ex) {
                logger.Warning(ex, StringTable.Resolve(1922809923));
                return;
            }

            ProcessFewSessions(record, exerciseFiles, configurationFileStream, calibrationFileStream);
        }
        finally {
            foreach (var kv in exerciseFiles) {
                kv.Value.Dispose();
            }
            if (configurationFileStream != null) {
                configurationFileStream.Dispose();
            }
            if (calibrationFileStream != null) {
                calibrationFileStream.Dispose();
            }
        }
    }

    /// <summary>
    /// Reads a whitespace-separated text file. "Sensors" lines add tracking point names to a
    /// pending group, and each "TransformationMatrix x y z" line closes that group with one
    /// position. "OFFSETZ v" sets a threshold that must be positive. Any other first token throws,
    /// and so does a file with no OFFSETZ line. Sensors listed after the last TransformationMatrix
    /// are dropped.
    /// </summary>
    private static Tuple<Dictionary<TrackingPointType, Vector32>, double> ReadCalibrationFile(Stream v) {
        StreamReader streamReader = new StreamReader(v);
        List<TrackingPointType> list = new List<TrackingPointType>();
        ConfigData config = new ConfigData();
        while (true) {
            string text = streamReader.ReadLine();
            if (text == null) {
                break;
            }

            // Blank or whitespace-only lines split into zero tokens and are skipped.
            string[] line = ParseCurvesWithValues(text);
            if (line.Length < 1) {
                continue;
            }

            if (line[0] == "Sensors") {
                for (int i = 1; i < line.Length; i++) {
                    // Enum.TryParse here is case-sensitive, and an unknown name aborts the whole
                    // file.
                    if (Enum.TryParse<TrackingPointType>(line[i], out var result)) {
                        list.Add(result);
                        continue;
                    }

                    throw new Exception(string.Format(StringTable.Resolve(1922809989), "_bidirectional_post_processing.calib", text, line[i]));
                }
            }
            else {
                if (line[0] == "TransformationMatrix") {
                    if (line.Length == 4) {
                        var position = new Vector32(ParseDoubleValues(line[1]), ParseDoubleValues(line[2]), ParseDoubleValues(line[3]));
                        config.Entries.Add(new ConfigEntry(list, position));
                    }
                    else {
                        throw new Exception(string.Format(StringTable.Resolve(1922810650), "_bidirectional_post_processing.calib", text));
                    }

                    // A fresh list is needed rather than Clear, because the ConfigEntry just added
                    // keeps a reference to the old one.
                    list = new List<TrackingPointType>();
                    continue;
                }

                if (line[0] == "OFFSETZ") {
                    if (line.Length != 2) {
                        throw new Exception(string.Format(StringTable.Resolve(1922810861), "_bidirectional_post_processing.calib", text));
                    }

                    config.Threshold = ParseDoubleValues(line[1]);
                    if (config.Threshold <= 0.0) {
                        throw new Exception(string.Format(StringTable.Resolve(1922810812), "_bidirectional_post_processing.calib", text, config.Threshold));
                    }

                    continue;
                }

                throw new Exception(string.Format(StringTable.Resolve(1922810395), "_bidirectional_post_processing.calib", text, line[0]));
            }
        }

        // Threshold starts at 0.0, so this catches a file that never had an OFFSETZ line.
        if (config.Threshold <= 0.0) {
            throw new Exception(string.Format(StringTable.Resolve(1922810460), "_bidirectional_post_processing.calib"));
        }

        // The groups are flattened into one map. If a tracking point appears in several groups,
        // the later entry wins.
        var points = new Dictionary<TrackingPointType, Vector32>();
        foreach (ConfigEntry entry in config.Entries) {
            foreach (TrackingPointType point in entry.TrackingPoints) {
                points[point] = entry.Position;
            }
        }

        return new Tuple<Dictionary<TrackingPointType, Vector32>, double>(points, config.Threshold);
    }

    /// <summary>
    /// External references and DTDs are not processed. Only the first "exercise" child of the root
    /// is read, and if there is none the default Placement is returned.
    /// </summary>
    private static Placement ParseConfiguration(Stream stream) {
        XPathDocument xPathDocument = new XPathDocument(XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
        XPathNavigator xPathNavigator = xPathDocument.CreateNavigator();
        xPathNavigator.MoveToChild(XPathNodeType.Element);
        // The root's namespace is used for child lookups only when the root has attributes;
        // otherwise children are matched with an empty namespace.
        string navigator = xPathNavigator.HasAttributes ? xPathNavigator.NamespaceURI : string.Empty;
        XPathNodeIterator xPathNodeIterator = xPathNavigator.SelectChildren("exercise", navigator);
        if (!xPathNodeIterator.MoveNext()) {
            return default(Placement);
        }

        XPathNavigator current = xPathNodeIterator.Current;
        Vector32 direction = ParseBackwardsFacingDirectionFromDirectionMatrix(current, navigator);

        return new Placement(ReadOptionalAssessmentFromExercise(current, navigator), direction);
    }

    /// <summary>
    /// Both the facingBackwardsDirection element and its vector3d child are required. The
    /// unprefixed XPath "vector3d" only matches elements without a namespace.
    /// </summary>
    private static Vector32 ParseBackwardsFacingDirectionFromDirectionMatrix(XPathNavigator source, string ns) {
        XPathNodeIterator xpathnodeiterator = source.SelectChildren("facingBackwardsDirection", ns);
        if (!xpathnodeiterator.MoveNext()) {
            throw new Exception("No calibration data found in configuration");
        }

        XPathNodeIterator xpathnodeiterator2 = xpathnodeiterator.Current.Select("vector3d");
        if (!xpathnodeiterator2.MoveNext()) {
            throw new Exception("No calibration data found in configuration");
        }

        return ParseToVector3D(xpathnodeiterator2.Current.Value);
    }

    /// <summary>
    /// Expects exactly three whitespace-separated numbers, such as "0 0 -1". Any other count throws
    /// an ArgumentException with the input as the parameter name.
    /// </summary>
    private static Vector32 ParseToVector3D(string data) {
        string[] array = ParseCurvesWithValues(data);
        if (array.Length != 3) {
            throw new ArgumentException("", data);
        }

        return new Vector32(ParseDoubleValues(array[0]), ParseDoubleValues(array[1]), ParseDoubleValues(array[2]));
    }

    /// <summary>
    /// Uses the invariant culture so that "1.5" parses the same under any locale. Malformed text
    /// throws a FormatException.
    /// </summary>
    private static double ParseDoubleValues(string data) {
        return double.Parse(data, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Builds one orientation from every "configuration" child. Each child contributes a rotation
    /// about its normalized pos/e2d axis by its orientation angle in degrees; for example, 90
    /// becomes π/2 radians. Each new rotation is multiplied on the left of the running product.
    /// With no configuration children the result stays Identity.
    /// </summary>
    private static Vector42 ReadOptionalAssessmentFromExercise(XPathNavigator xpath, string ns) {
        XPathNodeIterator xPathNodeIterator = xpath.SelectChildren("configuration", ns);
        Vector42 orientation = Vector42.Identity;
        while (xPathNodeIterator.MoveNext()) {
            XPathNodeIterator xPathNodeIterator2 = xPathNodeIterator.Current.Select("pos/e2d");
            if (!xPathNodeIterator2.MoveNext()) {
                throw new Exception(StringTable.Resolve(1922811171));
            }

            Vector32 direction = ParseToVector3D(xPathNodeIterator2.Current.Value);
            XPathNodeIterator xPathNodeIterator3 = xPathNodeIterator.Current.Select("orientation");
            if (!xPathNodeIterator3.MoveNext()) {
                throw new Exception(StringTable.Resolve(1922811171));
            }

            double num = ParseDoubleValues(xPathNodeIterator3.Current.Value);
            direction.Normalize();
            Vector42 sampleR = Vector42.Rotation(direction, num * (Math.PI / 180.0));
            sampleR.Normalize();
            orientation = sampleR * orientation;
        }
        return orientation;
    }

    /// <summary>
    /// Reads a tab-separated file in three parts. It skips lines until the first field is "frame",
    /// discards one line, then takes the next line as column labels. After that come data rows
    /// whose first field is a global frame number.
    /// </summary>
    private static void ProcessOneSessionExerciseFile(ExerciseRecord exercise, Stream source, int firstPointIndex, ref Placement placement, Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>> correctPoints) {
        var source2 = new StreamReader(source);

        string text;
        string[] array2;

        while (true) {
            text = source2.ReadLine();
            if (text == null) {
                throw new InvalidDataException("Wrong FC file from post processing. No header to data.");
            }

            array2 = ParseCurvesWithValues(text, "\t");
            if (array2.Length < 1) {
                continue;
            }

            if (array2[0] == "frame") {
                break;
            }
        }

        // The line right after the "frame" line is skipped without being inspected.
        if (source2.ReadLine() == null) {
            throw new InvalidDataException("Wrong FC file from post processing. No header details to data.");
        }

        string text2 = source2.ReadLine();
        if (text2 == null) {
            throw new InvalidDataException("Wrong FC file from post processing. No header details to data.");
        }

        string expression = text2;
        string[] array3 = ParseCurvesWithValues(expression, "\t");

        List<JointSpec> list = new List<JointSpec>();
        // ColumnIndex is the joint slot written in the snapshot, and -1 means the joint only
        // yields a tracking point. TrackingPointType.Invalid means it only updates the snapshot
        // slot.
        list.Add(new JointSpec(-1, TrackingPointType.CenterOfMass, StringTable.Resolve(1922810901)));
        list.Add(new JointSpec(2, TrackingPointType.Invalid, StringTable.Resolve(1922810880)));
        list.Add(new JointSpec(3, TrackingPointType.HeadTopAnatomic, StringTable.Resolve(1922810997)));
        list.Add(new JointSpec(4, TrackingPointType.ShoulderLeftSurface, StringTable.Resolve(1922810978)));
        list.Add(new JointSpec(8, TrackingPointType.ShoulderRightSurface, StringTable.Resolve(1922810962)));
        list.Add(new JointSpec(12, TrackingPointType.HipLeftAnatomic, StringTable.Resolve(1922810946)));
        list.Add(new JointSpec(13, TrackingPointType.KneeLeftAnatomic, StringTable.Resolve(1922811061)));
        list.Add(new JointSpec(14, TrackingPointType.AnkleLeftAnatomic, StringTable.Resolve(1922811049)));
        list.Add(new JointSpec(16, TrackingPointType.HipRightAnatomic, StringTable.Resolve(1922811037)));
        list.Add(new JointSpec(17, TrackingPointType.KneeRightAnatomic, StringTable.Resolve(1922811024)));
        list.Add(new JointSpec(18, TrackingPointType.AnkleRightAnatomic, StringTable.Resolve(1922811012)));
        list.Add(new JointSpec(20, TrackingPointType.Invalid, StringTable.Resolve(1922811128)));
        list.Add(new JointSpec(21, TrackingPointType.HandTipLeftSurface, StringTable.Resolve(1922811117)));
        list.Add(new JointSpec(23, TrackingPointType.HandTipRightSurface, StringTable.Resolve(1922811094)));

        // Each joint gets three labels, formed from a prefix plus its name. The stored JointIndex
        // objects are the same instances held by the JointSpec, so setting Index below also
        // updates the spec.
        var dictionary = new Dictionary<string, JointIndex>();

        foreach (var item in list) {
            dictionary[StringTable.Resolve(1922811711) + item.Name] = item.XIndex;
            dictionary[StringTable.Resolve(1922811702) + item.Name] = item.YIndex;
            dictionary[StringTable.Resolve(1922811693) + item.Name] = item.ZIndex;
        }

        // The loop starts at 1 because column 0 holds the frame number. If a label repeats, the
        // last matching column wins.
        for (int i = 1; i < array3.Length; i++) {
            if (dictionary.TryGetValue(array3[i], out var value)) {
                value.Index = i;
            }
        }

        // Every label must be present. num ends as the highest column index used, which is the
        // minimum row width minus one.
        int num = -1;
        foreach (KeyValuePair<string, JointIndex> item2 in dictionary) {
            if (item2.Value.Index == -1) {
                throw new InvalidDataException($"Configuration file misses a column with a label {item2.Key}");
            }

            if (item2.Value.Index > num) {
                num = item2.Value.Index;
            }
        }

        var dictionary2 = new Dictionary<int, List<FrameJoint>>();

        while (true) {
            string text3 = source2.ReadLine();
            if (text3 == null) {
                break;
            }

            string[] values = ParseCurvesWithValues(text3, "\t");
            // A row too short to hold every needed column ends reading instead of being skipped.
            if (values.Length <= num) {
                break;
            }

            // Frame numbers run across all exercises, so only frames from firstPointIndex to
            // firstPointIndex + setCount - 1 belong here. For example, with offset 10 and 5 sets,
            // frames 10–14 map to sets 0–4. The first frame outside that range stops reading.
            int num2 = int.Parse(values[0]);
            if (num2 < firstPointIndex || num2 >= firstPointIndex + exercise.GetSetCount()) {
                break;
            }

            num2 -= firstPointIndex;
            var list2 = new List<FrameJoint>();
            foreach (JointSpec item3 in list) {
                var position = default(Vector32);
                position.X = ParseDoubleValues(values[item3.XIndex.Index]);
                position.Y = ParseDoubleValues(values[item3.YIndex.Index]);
                position.Z = ParseDoubleValues(values[item3.ZIndex.Index]);
                var item = new FrameJoint {
                    JointId = item3.ColumnIndex,
                    TrackingPoint = item3.TrackingPoint,
                    Position = placement.ApplyInverse(position)
                };
                list2.Add(item);
            }

            dictionary2[num2] = list2;
        }

        // Tracked joints in each set's primary snapshot are first downgraded to Inferred. Then
        // only the joints read from this file are overwritten and marked Tracked.
        foreach (KeyValuePair<int, List<FrameJoint>> item4 in dictionary2) {
            TrackingSession session = exercise.GetSets()[item4.Key];
            StateSnapshot snapshot = session.GetPrimaryStore();
            for (int j = 0; j < snapshot.GetSource().GetCount(); j++) {
                if (snapshot.GetTrackStates()[j] == TrackingState.Tracked) {
                    snapshot.GetTrackStates()[j] = TrackingState.Inferred;
                }
            }

            var points = new Dictionary<TrackingPointType, TrackedValue>();
            foreach (FrameJoint current in item4.Value) {
                if (current.JointId != -1) {
                    snapshot.GetBlocks()[current.JointId] = current.Position;
                    snapshot.GetTrackStates()[current.JointId] = TrackingState.Tracked;
                }

                if (current.TrackingPoint != TrackingPointType.Invalid) {
                    points[current.TrackingPoint] = new TrackedValue(TrackingState.Tracked, current.Position);
                }
            }

            // Replaces any earlier point map for the same session.
            correctPoints[session] = points;
        }
    }

    /// <summary>
    /// Empty fields are kept so that each value stays at the same index as its header label.
    /// </summary>
    private static string[] ParseCurvesWithValues(string line, string separator) {
        if (separator.Length == 0) {
            throw new ArgumentException(StringTable.Resolve(1922811728), StringTable.Resolve(1922811823));
        }

        return line.Split(new string[] { separator }, StringSplitOptions.None);
    }

    /// <summary>
    /// A null separator splits on whitespace and drops empty entries.
    /// </summary>
    private static string[] ParseCurvesWithValues(string line) {
        return line.Split((string[])null, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// First throws if the record has no exercise with a matching id. Snapshots are changed in
    /// place file by file, so a failure partway leaves earlier sets updated while the joint states
    /// and calibration are not stored.
    /// </summary>
    private static void ProcessFewSessions(Record record, Dictionary<ExerciseId, Stream> sources, Stream configurationStream, Stream calibrationStream) {
        Placement placement = ParseConfiguration(configurationStream);
        var calibration = ReadCalibrationFile(calibrationStream);
        var jointStates = new Dictionary<TrackingSession, Dictionary<TrackingPointType, TrackedValue>>();
        foreach (KeyValuePair<ExerciseId, Stream> source2 in sources) {
            ExerciseRecord exercise = record.Exercises.First((ExerciseRecord x) => x.GetExerciseId() == source2.Key);
            int num = 0;
            // The offset is the total set count of all exercises listed before this one. For
            // example, exercises with 3 and 4 sets ahead of it give 7.
            for (int i = 0; i < record.Exercises.Count; i++) {
                var previous = record.Exercises[i];
                if (ReferenceEquals(previous, exercise)) {
                    break;
                }

                num += previous.GetSetCount();
            }

            ProcessOneSessionExerciseFile(exercise, source2.Value, num, ref placement, jointStates);
        }

        // Joint states from all exercise files are stored together, only after every file has been
        // processed.
        CapturedDataExtensions.SetJointStates(record, jointStates);
        CapturedDataExtensions.SetCalibration(record, calibration);
    }

    /// <summary>
    /// One calibration group: the tracking points listed before a TransformationMatrix line, plus
    /// its position.
    /// </summary>
    private sealed class ConfigEntry {
        public List<TrackingPointType> TrackingPoints;
        public Vector32 Position;

        public ConfigEntry(List<TrackingPointType> trackingPoints, Vector32 position) {
            TrackingPoints = trackingPoints;
            Position = position;
        }
    }

    /// <summary>
    /// Collects calibration groups in file order together with the OFFSETZ threshold.
    /// </summary>
    private sealed class ConfigData {
        public double Threshold;
        public List<ConfigEntry> Entries = new List<ConfigEntry>();
    }

    /// <summary>
    /// Describes one joint column group: the snapshot slot, the tracking point, the label suffix
    /// and the three column positions, which stay -1 until found.
    /// </summary>
    private sealed class JointSpec {
        public int ColumnIndex;
        public TrackingPointType TrackingPoint;
        public string Name;
        public JointIndex XIndex;
        public JointIndex YIndex;
        public JointIndex ZIndex;

        public JointSpec(int columnIndex, TrackingPointType trackingPoint, string name) {
            ColumnIndex = columnIndex;
            TrackingPoint = trackingPoint;
            Name = name;
            XIndex = new JointIndex(-1);
            YIndex = new JointIndex(-1);
            ZIndex = new JointIndex(-1);
        }
    }

    /// <summary>
    /// A mutable holder so that the label dictionary and the JointSpec share one column index.
    /// </summary>
    private sealed class JointIndex {
        public int Index;

        public JointIndex(int index) {
            Index = index;
        }
    }

    /// <summary>
    /// One joint's transformed position from a single data row, tagged with its snapshot slot and
    /// tracking point.
    /// </summary>
    private struct FrameJoint {
        public int JointId;
        public TrackingPointType TrackingPoint;
        public Vector32 Position;
    }
}

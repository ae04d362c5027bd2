using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment;
using Gallabex.PostureAssessment.TrackingPoints;
using Gallabex.Questionnaire;
using Newtonsoft.Json.Linq;
using Xunit;
using Record = Gallabex.CapturedData.Record;

public class ExportTests
{
	private static string NewFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "exports-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>
	/// The knee, ankle, foot, hand and centre-of-mass points come from the depth images, which the
	/// synthetic capture lacks; the record carries them as imported post-processed points instead
	/// (as SessionLoader stores them), taken from the sensor joints.
	/// </summary>
	private static readonly Dictionary<TrackingPointType, int[]> DepthPoints = new Dictionary<TrackingPointType, int[]>
	{
		{ TrackingPointType.CenterOfMass, new[] { 0, 1 } }, { TrackingPointType.TechnicalHipsMiddleAnatomic, new[] { 12, 16 } },
		{ TrackingPointType.WristLeft, new[] { 6 } }, { TrackingPointType.WristRight, new[] { 10 } },
		{ TrackingPointType.ShoulderLeftSurfaceCalibrated, new[] { 4 } }, { TrackingPointType.ShoulderRightSurfaceCalibrated, new[] { 8 } },
		{ TrackingPointType.HandTipLeftSurface, new[] { 21 } }, { TrackingPointType.HandTipRightSurface, new[] { 23 } },
		{ TrackingPointType.KneeLeftAnatomic, new[] { 13 } }, { TrackingPointType.KneeRightAnatomic, new[] { 17 } },
		{ TrackingPointType.AnkleLeftAnatomic, new[] { 14 } }, { TrackingPointType.AnkleRightAnatomic, new[] { 18 } },
		{ TrackingPointType.TechnicalPointAnkleLeft, new[] { 14 } }, { TrackingPointType.TechnicalPointAnkleRight, new[] { 18 } },
		{ TrackingPointType.TechnicalFootCenterLeft, new[] { 14, 15 } }, { TrackingPointType.TechnicalFootCenterRight, new[] { 18, 19 } },
		{ TrackingPointType.TechnicalFootTipLeft, new[] { 15 } }, { TrackingPointType.TechnicalFootTipRight, new[] { 19 } },
	};

	/// <summary>
	/// The synthetic capture of a known person run through the pipeline the way ReportFactory runs
	/// it. The scan part gets the ray table the sensor delivers with every scan.
	/// </summary>
	private static AssessmentBundle Assess(SyntheticCapture capture)
	{
		PersonProfile person = capture.Record.GetSubject();
		person.SetIdentity(PersonIdentity.FromEMailOrGlobalPid("someone@example.org"));
		person.SetGender(Gender.Female);
		person.SetAge(57);
		person.SetHeight(1.66);
		person.SetWeight(71.5);
		person.SetLanguage(Language.German);
		person.SetLanguages(new[] { Language.German });
		capture.Part.GetFormat().SetPoints(Enumerable.Range(0, 64 * 48).Select(i => new Point2D((i % 64 - 32) / 64.0, (i / 64 - 24) / 64.0)).ToArray());
		capture.Record.SetJointStates(capture.Record.Exercises.SelectMany(e => e.GetSets()).ToDictionary(session => session, session =>
			DepthPoints.ToDictionary(point => point.Key, point => new TrackedValue(TrackingState.Tracked,
				(1.0 / point.Value.Length) * point.Value.Aggregate(new Vector32(0, 0, 0), (sum, j) => sum + session.GetSecondaryStore().GetBlocks()[j])))));

		var processor = new CaptureProcessor(capture.Record);
		processor.EnsureExercisesAssigned();
		processor.RunPipeline(CancellationToken.None);
		var bundle = new AssessmentBundle(capture.Record, processor.GetContext(), processor.GetResults());
		bundle.ExecuteAll();
		return bundle;
	}

	/// <summary>
	/// Runs the action in a new AppDomain that has first run an empty program, so that
	/// Assembly.GetEntryAssembly() gives a program as it does in the application; in the test
	/// runner's own AppDomain it gives null.
	/// </summary>
	internal static void RunAsProgram(string folder, CrossAppDomainDelegate action)
	{
		AssemblyBuilder program = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Program"), AssemblyBuilderAccess.Save, folder);
		TypeBuilder type = program.DefineDynamicModule("Program", "Program.exe").DefineType("Program");
		MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
		main.GetILGenerator().Emit(OpCodes.Ret);
		type.CreateType();
		program.SetEntryPoint(main);
		program.Save("Program.exe");
		AppDomain domain = AppDomain.CreateDomain("Program", null, AppDomain.CurrentDomain.SetupInformation);
		try
		{
			domain.ExecuteAssembly(Path.Combine(folder, "Program.exe"));
			domain.SetData("folder", folder);
			domain.DoCallBack(action);
		}
		finally
		{
			AppDomain.Unload(domain);
		}
	}

	[Fact]
	public void TheResearchExportWritesItsFolder()
	{
		var capture = SyntheticCapture.Full();
		AssessmentBundle bundle = Assess(capture);
		string folder = NewFolder();

		new ResultExporter(capture.Record, bundle, Language.German).Export(folder);

		JObject result = JObject.Parse(File.ReadAllText(Path.Combine(folder, ResultExporter.BundleFileName)));
		Assert.Equal("de", (string)result["language"]);
		Assert.Equal("Kinect2", (string)result["sensor"]["model"]);
		Assert.Equal(new[] { "stand_still_face_view", "side_bend", "squat", "squat_left", "squat_right", "balance_left_leg", "balance_right_leg" },
			((JObject)result["movements"]).Properties().Select(p => p.Name));
		Assert.Equal(64 * 48 * 8, new FileInfo(Path.Combine(folder, "reprojection_table_bin", ResultExporter.BinaryFileName)).Length);

		JObject skeletons = JObject.Parse(File.ReadAllText(Path.Combine(folder, "kinect_skeletons", "squat", ResultExporter.BundleFileName)));
		Assert.Equal(150, ((JArray)skeletons["Frames"]).Count);
		Assert.Equal(4967, (int)skeletons["Frames"][149]["TimeStampMs"]);

		// Only the frames of the assessed squat go out, each with a position per named point.
		JObject points = JObject.Parse(File.ReadAllText(Path.Combine(folder, "tracking_points", "squat", ResultExporter.BundleFileName)));
		Assert.Equal(bundle.GetOrderedResults(ExerciseId.Squat)[0].StartFrame, (int)points["Frames"][0]["FrameIndex"]);
		Assert.Equal(((JArray)points["TrackingPoints"]).Count, ((JArray)points["Frames"][0]["PointsPositions"]).Count);
		ExerciseReportBase squat = bundle.GetComponents().Single(c => c.GetExerciseId() == ExerciseId.Squat);
		JObject measures = JObject.Parse(File.ReadAllText(Path.Combine(folder, "measures", "squat", ResultExporter.BundleFileName)));
		Assert.Equal(squat.GetRecords().Count, ((JObject)measures["Assessments"][squat.GetTitle()]).Count);
		Assert.True(File.Exists(Path.Combine(folder, "body_depths_bin", "squat", ResultExporter.BinaryFileName)));
	}

	[Fact]
	public void TheTableExportWritesOneSectionPerReport()
	{
		string folder = NewFolder();

		RunAsProgram(folder, WriteTable);

		string[] lines = File.ReadAllLines(Path.Combine(folder, "export.csv"));
		Assert.Equal(File.ReadAllLines(Path.Combine(folder, "sections.txt")), lines.Where(l => l.StartsWith("[")));
		// The person's age and height, under the labels that name them.
		Assert.Contains("Age:\t57", lines);
		Assert.Contains("Height:\t1.7", lines);
		// A report's second block holds its lists and series: shorter ones are padded, so every row
		// has as many cells as the header.
		var valueBlocks = string.Join("\n", lines).TrimEnd('\n').Split(new[] { "\n\n" }, StringSplitOptions.None)
			.Select(block => block.Split('\n')).Where(block => block[0] != "" && !block[0].StartsWith("[")).ToList();
		Assert.NotEmpty(valueBlocks);
		Assert.All(valueBlocks, block => Assert.All(block, row => Assert.Equal(block[0].Count(c => c == '\t'), row.Count(c => c == '\t'))));
	}

	private static void WriteTable()
	{
		string folder = (string)AppDomain.CurrentDomain.GetData("folder");
		var capture = SyntheticCapture.Full();
		AssessmentBundle bundle = Assess(capture);

		new TableReportWriter(capture.Record, bundle, "unit").WriteToFile(Path.Combine(folder, "export.csv"));

		File.WriteAllLines(Path.Combine(folder, "sections.txt"), new[] { CmdStrings.CsvHeaderSectionGeneral, CmdStrings.CsvHeaderSectionRecordAndPerson }
			.Concat(bundle.GetComponents().Select(c => c.GetTitle())).Select(t => "[" + t + "]"));
	}

	/// <summary>
	/// PostureReportLoader reads a scan file, and the frames of a scan file are written with their
	/// depth tiles through WPF's PNG encoder, which Mono lacks; so this runs what the loader's checks
	/// run, on the assessed capture.
	/// </summary>
	[Fact]
	public void TheFeetCheckWritesItsTables()
	{
		var capture = SyntheticCapture.Full();
		AssessmentBundle bundle = Assess(capture);
		string scan = Path.Combine(NewFolder(), "scan" + Record.ContentKey);

		// What CheckPrimary and CheckSecondary run for the combined files; the safe variant reports
		// any failure as false.
		Assert.True(bundle.ExportToFileSafely(scan.Replace(Record.ContentKey, ".feetchecklced")));
		Assert.True(bundle.ExportToFile(scan.Replace(Record.ContentKey, ".feetcheckrced")));

		foreach (string suffix in new[] { ".feetchecklced", ".feetcheckrced" })
		{
			string[] lines = File.ReadAllLines(scan.Replace(Record.ContentKey, suffix));
			Assert.Equal(bundle.GetComponents().Select(c => c.GetTitle()), lines[0].Split('\t').Where(cell => cell != ""));
			Assert.Equal(2 + bundle.GetComponents().Max(c => c.MaxValueCount()), lines.Length);
		}
	}

	[Fact]
	public void PostProcessedPointsAreImported()
	{
		var capture = SyntheticCapture.Full();
		// Preparing the capture gives every frame the working joint store the import writes into.
		new CaptureProcessor(capture.Record);
		string folder = NewFolder();
		// The loader takes only a backslash as a directory separator, as on Windows; here it is part
		// of the file names. The configuration sets the post-processing frame 0.5 m along Z.
		string baseName = Path.Combine(folder, "session\\scan");
		File.WriteAllText(baseName + "_bidirectional_post_processing_configuration.csv",
			"<root><exercise><facingBackwardsDirection><vector3d>0 0 0.5</vector3d></facingBackwardsDirection></exercise></root>");
		File.WriteAllText(Path.Combine(folder, "session\\_bidirectional_post_processing.calib"),
			"Sensors HeadTopAnatomic\nTransformationMatrix 0 0.01 0\nOFFSETZ 0.5\n");
		int[] names = { 1922810901, 1922810880, 1922810997, 1922810978, 1922810962, 1922810946, 1922811061, 1922811049, 1922811037, 1922811024, 1922811012, 1922811128, 1922811117, 1922811094 };
		string header = "frame\t" + string.Join("\t", names.SelectMany(n => new[] { 1922811711, 1922811702, 1922811693 }.Select(axis => StringTable.Resolve(axis) + StringTable.Resolve(n))));
		// Frame numbers run over all exercises; the squat starts after 90 standing and 210 side bend frames.
		string Row(int frame) => frame + "\t" + string.Join("\t", names.Select((n, k) => FormattableString.Invariant($"{k}\t{k + 0.5}\t2")));
		var files = new Dictionary<string, string>
		{
			{ "_stand_still.csv", "" }, { "_side_bend.csv", "" }, { "_squat.csv", Row(300) + "\n" + Row(301) + "\n" },
			{ "_squat_left.csv", "" }, { "_squat_right.csv", "" }, { "_balance_left_leg.csv", "" }, { "_balance_right_leg.csv", "" },
		};
		foreach (var file in files)
			File.WriteAllText(baseName + file.Key, "frame\tpost processing\nunits\n" + header + "\n" + file.Value);

		SessionLoader.LoadSession(baseName + Record.ContentKey, capture.Record, new Logger("test"));

		ExerciseRecord squat = capture.Record.Exercises.Single(e => e.GetExerciseId() == ExerciseId.Squat);
		var states = capture.Record.GetJointStates();
		Assert.Equal(new[] { squat.GetSets()[0], squat.GetSets()[1] }, states.Keys);
		var expected = new Vector32(2, 2.5, 2) - new Vector32(0, 0, 0.5);
		Assert.Equal(expected, states[squat.GetSets()[1]][TrackingPointType.HeadTopAnatomic].Value);
		Assert.False(states[squat.GetSets()[1]].ContainsKey(TrackingPointType.Invalid));
		StateSnapshot snapshot = squat.GetSets()[1].GetPrimaryStore();
		Assert.Equal(expected, snapshot.GetBlocks()[3]);
		Assert.Equal(TrackingState.Inferred, snapshot.GetTrackStates()[1]);
		Assert.Equal(0.5, capture.Record.GetCalibration().Item2);
	}

	[Fact]
	public void TheQuestionnaireFileReadsBack()
	{
		var data = new GeneralQuestionnaireData { Gender = Gender.Female, Age = 57, Weight = 71.5f, DominantSide = DominantSide.Right, IHaveHadAFall = true };
		data.DiscomfortAreas.Add(DiscomfortArea.LowerBack);
		data.DiscomfortAreas.Add(DiscomfortArea.LeftKnee);
		var text = new StringWriter();

		data.WriteGeneralData(text);
		var read = new GeneralQuestionnaireData();
		read.ReadGeneralData(new StringReader(text.ToString()));

		Assert.Equal(Gender.Female, read.Gender);
		Assert.Equal(57, read.Age);
		Assert.Equal(71.5f, read.Weight);
		Assert.Equal(DominantSide.Right, read.DominantSide);
		Assert.True(read.IHaveHadAFall);
		Assert.Equal(new[] { DiscomfortArea.LowerBack, DiscomfortArea.LeftKnee }, read.DiscomfortAreas.ToArray());
	}
}

using System.IO;
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Xunit;
using Record = Gallabex.CapturedData.Record;

public class ScanFileTests
{
	private static Record MakeRecord()
	{
		var profile = new PersonProfile();
		profile.SetIdentity(PersonIdentity.FromEMailOrGlobalPid("someone@example.org"));
		profile.SetGender(Gender.Female);
		profile.SetAge(41);
		profile.SetHeight(1.72);
		profile.SetWeight(64.5);
		profile.SetLanguages(new[] { Language.German, Language.Swedish });
		profile.SetMeasurements(new[] { DiscomfortArea.LowerBack, DiscomfortArea.LeftKnee });

		var part = new ReportState(BodyModelDefinitions.Kinect2WithFaceDescriptor);
		part.SetTitle("front");
		part.SetModel(SensorModel.AzureKinect);
		part.SetFormat(new PixelRayCache(new Size3(64, 48), new Orientation(0.1, 0.2, 0.3), null));
		part.SetFilter(new PlaneEquation(new[] { 0.0, 1.0, 0.0, 0.9 }));

		var record = new Record(profile, part);
		record.SetLabel("memo");
		record.SetLanguage(Language.English);
		var squat = new ExerciseRecord(part);
		squat.SetExerciseId(ExerciseId.Squat);
		squat.SetExerciseMode(ExerciseMode.Easy);
		squat.SetRepeatCount(3);
		squat.Weight = 2.5;
		squat.GetFailureReasons().Add(ExerciseFailureReason.SquatTooDeep);
		record.AddExercise(squat);
		var balance = new ExerciseRecord(part);
		balance.SetExerciseId(ExerciseId.BalanceLeftLeg);
		record.AddExercise(balance);
		return record;
	}

	private static MemoryStream Write(Record record)
	{
		var stream = new MemoryStream();
		new BinaryWriter(stream).WriteRecord(record, null);
		stream.Position = 0;
		return stream;
	}

	[Fact]
	public void ARecordReadsBackAsItWasWritten()
	{
		Record original = MakeRecord();

		Record read = new BinaryReader(Write(original)).ReadRecord(null);

		PersonProfile subject = read.GetSubject();
		Assert.Equal(original.GetSubject().GetIdentity(), subject.GetIdentity());
		Assert.Equal(Gender.Female, subject.GetGender());
		Assert.Equal(41, subject.GetAge());
		Assert.Equal(1.72, subject.GetHeight());
		Assert.Equal(64.5, subject.GetWeight());
		Assert.Equal(new[] { Language.German, Language.Swedish }, subject.GetLanguages());
		Assert.Equal(new[] { DiscomfortArea.LowerBack, DiscomfortArea.LeftKnee }, subject.GetMeasurements());
		Assert.Equal(original.GetCapturedAt(), read.GetCapturedAt());
		Assert.Equal("memo", read.GetLabel());
		Assert.Equal(Language.English, read.GetLanguage());

		ReportState part = read.GetFirstScanPart();
		Assert.Same(BodyModelDefinitions.Kinect2WithFaceDescriptor, part.GetProvider());
		Assert.Equal("front", part.GetTitle());
		Assert.Equal(SensorModel.AzureKinect, part.GetModel());
		Assert.Equal(new Size3(64, 48), part.GetFormat().Primary);
		Assert.Equal(0.9, part.GetFilter().W, 6);

		Assert.Equal(new[] { ExerciseId.Squat, ExerciseId.BalanceLeftLeg }, read.Exercises.Select(e => e.GetExerciseId()).ToArray());
		ExerciseRecord squat = read.Exercises[0];
		Assert.Same(part, squat.GetSource());
		Assert.Equal(ExerciseMode.Easy, squat.GetExerciseMode());
		Assert.Equal(3, squat.GetRepeatCount());
		Assert.Equal(2.5, squat.Weight);
		Assert.Equal(new[] { ExerciseFailureReason.SquatTooDeep }, squat.GetFailureReasons().ToArray());
		Assert.Empty(read.Exercises[1].GetFailureReasons());
	}

	[Fact]
	public void TheOutlineReadLeavesTheExercisesOut()
	{
		Record read = new BinaryReader(Write(MakeRecord())).ReadRecordOptional(null);

		Assert.Equal(0, read.GetExerciseCount());
		Assert.Equal("front", read.GetFirstScanPart().GetTitle());
	}

	[Fact]
	public void AStreamThatIsNoScanFileIsRejected()
	{
		var stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 not a scan"));

		Assert.Throws<InvalidDataException>(() => new BinaryReader(stream).ReadRecordOptional(null));
	}

	[Fact]
	public void ATruncatedScanFileFailsToRead()
	{
		byte[] bytes = Write(MakeRecord()).ToArray();
		var truncated = new MemoryStream(bytes, 0, bytes.Length - 9);

		Assert.Throws<EndOfStreamException>(() => new BinaryReader(truncated).ReadRecord(null));
	}

	[Theory]
	[InlineData(0, 8)]
	[InlineData(0, 12)]
	[InlineData(2, 14)]
	public void DepthTilesRoundTripThroughTheBlockCodecs(int flags, int codec)
	{
		var encoding = (ConversionFlags)flags;
		var view = new TileView(new PixelRayCache(new Size3(4, 3), new Orientation(0, 0, 0), null));
		var values = new ushort[12];
		var labels = new byte[12];
		for (int i = 0; i < 12; i++)
		{
			values[i] = (ushort)(1000 + 20 * i);
			labels[i] = (byte)(i % 4 == 0 ? 0 : 1);
		}
		view.Rebuild(values, labels, 1, false);
		var pool = new ArrayPool<byte>(4, 1 << 16);
		var stream = new MemoryStream();

		view.CreateWriter(encoding, codec, pool).WriteBody(view.GetTiles(), new BinaryWriter(stream));
		var read = new FixedValue[view.GetTiles().Length];
		stream.Position = 0;
		view.CreateWriter(WriterFactory.Pack(codec, encoding), pool).ReadBody(new BinaryReader(stream), (int)stream.Length, read);

		Assert.Equal(new Size3(3, 3), view.GetCellGrid());
		Assert.Equal(view.GetTiles().Select(t => t.Thousandths), read.Select(t => t.Thousandths));
	}

	[Fact]
	public void FixedValueMinAndMaxPickTheSmallerAndTheLargerValue()
	{
		FixedValue small = FixedValue.FromDouble(1.5), large = FixedValue.FromDouble(2.5);
		Assert.Equal(small.Thousandths, FixedValue.Min(large, small).Thousandths);
		Assert.Equal(large.Thousandths, FixedValue.Max(small, large).Thousandths);
	}
}

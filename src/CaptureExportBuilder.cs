/*
 * Builds a metadata object from a captured record and an assessment bundle, then writes it as JSON
 * to a path through the base class's WriteJson. Export calls BuildMetadata. BuildMetadata fills in
 * the capture time, label, language code, subject profile, sensor details and floor geometry, then
 * adds one movement entry per exercise under a formatted exercise key. Each Convert overload maps
 * one source type to one export type. The record comes through the base constructor as
 * sourceRecord, and the bundle supplies the height metric and the floor plane.
 */
using System.Linq;

using Gallabex.BaseDataTypes;

internal sealed class CaptureExportBuilder : JsonExportBase
{
	private readonly Gallabex.PostureAssessment.AssessmentBundle bundle;
	private readonly Language? language;

	public CaptureExportBuilder(Gallabex.CapturedData.Record record, Gallabex.PostureAssessment.AssessmentBundle bundle, Language? language)
		: base(record)
	{
		this.bundle = bundle;
		this.language = language;
	}

	public static string FormatExerciseId(ExerciseId exerciseId, ExportFormat format)
	{
		var name = exerciseId.ToString();
		// When the name ends with the suffix literal, its last 8 characters are cut off, so the 8
		// must match that literal's length.
		if (name.EndsWith("<suffix>"))
		{
			name = name.Substring(0, name.Length - 8);
		}

		switch (format)
		{
			case ExportFormat.Original:
				return name;
			case ExportFormat.CamelCase:
				return ToCamelCase(name);
			case ExportFormat.SnakeCase:
				return ToSnakeCase(name);
			// Any ExportFormat value other than the three handled here throws instead of falling
			// back to a default style.
			default:
				throw new System.NotSupportedException();
		}
	}

	public void Export(string path)
	{
		var metadata = this.BuildMetadata();
		this.WriteJson(metadata, path);
	}

	private CaptureMetadata BuildMetadata()
	{
		// Language becomes the two-letter ISO code, or an empty string when no language was given;
		// Sensor describes only the first scan part.
		var metadata = new CaptureMetadata
		{
			CapturedAt = this.sourceRecord.GetCapturedAt(),
			CapturedBy = this.sourceRecord.GetLabel(),
			Language = this.language.HasValue ? CultureExtensions.ToCultureInfo(this.language.Value).TwoLetterISOLanguageName : string.Empty,
			Person = this.Convert(this.sourceRecord.GetSubject()),
			Sensor = this.Convert(this.sourceRecord.GetFirstScanPart()),
			Geometry = ConvertGeometry(this.bundle.GetSessionInfo()),
		};

		foreach (ExerciseRecord exercise in this.sourceRecord.Exercises)
		{
			// Two ids that differ only by the stripped suffix produce the same key here.
			var key = FormatExerciseId(exercise.GetExerciseId(), this.GetNamingStyle());
			var result = Convert(exercise);
			metadata.Movements.Add(key, result);
		}

		return metadata;
	}

	private ClientProfile Convert(PersonProfile person)
	{
		// EvaluatedHeight is the bundle's motion metric rounded to 2 decimals, not a value read
		// from the person.
		return new ClientProfile
		{
			PersonIdentity = person.GetIdentity().ToString(),
			Gender = person.GetGender(),
			Age = person.GetAge(),
			WeightKg = person.GetWeight(),
			DominantSide = person.GetDominantSide(),
			HasFalls = person.GetHasFalls(),
			DiscomfortAreas = person.GetMeasurements().ToArray(),
			EvaluatedHeight = RoundTo(this.bundle.GetMotionMetric(), 2),
		};
	}

	private DeviceInfo Convert(ReportState state)
	{
		return new DeviceInfo
		{
			Model = state.GetModel().ToString(),
			HardwareSerialNumber = state.GetLabel(),
			DepthCameraGeometry = this.Convert(state.GetFormat()),
		};
	}

	private CameraView Convert(PixelRayCache cache)
	{
		// The secondary roll and pitch are exported as horizontal and vertical field of view, each
		// rounded to 3 decimals.
		return new CameraView
		{
			Width = cache.Primary.GetWidth(),
			Height = cache.Primary.Height,
			HorizontalFov = RoundTo(cache.Secondary.GetRoll(), 3),
			VerticalFov = RoundTo(cache.Secondary.GetPitch(), 3),
		};
	}

	private static ExerciseResult2 Convert(ExerciseRecord exercise)
	{
		// When ComputeRate yields null, ActualFps falls back to the exercise's Weight value.
		return new ExerciseResult2
		{
			ActualFps = exercise.ComputeRate() ?? exercise.Weight,
			Mode = exercise.GetExerciseMode(),
			RepeatCount = exercise.GetRepeatCount(),
			FailureReasons = exercise.GetFailureReasons().ToArray(),
		};
	}

	private static SceneSettings ConvertGeometry(PlaneEquation floor)
	{
		// The floor plane is reported in sensor coordinates, converted by ToQuad.
		return new SceneSettings
		{
			CoordinateSystem = CaptureMode.Sensor,
			FloorPlane = ToQuad(floor),
		};
	}
}

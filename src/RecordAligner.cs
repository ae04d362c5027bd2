/*
 * For each squat-variant exercise, replaces the arm joints in every set's primary snapshot with a
 * fixed template pose fitted to the measured body. In each set, the normalized vector from point 4
 * to point 8 gives a direction. Points 5 and 9 anchor the two arms, and their distances to points
 * 6 and 10 give each arm's scale. A per-sensor template is copied, scaled, rotated onto that
 * direction and moved to its anchor. It is then written into the positions and rotations, marked
 * Inferred and reprojected to 2D.
 */
using System.Collections.Generic;
using System.Linq;

internal static class RecordAligner
{
	public static void ProcessRecord(Gallabex.CapturedData.Record record)
	{
		foreach(ExerciseRecord exercise in record.Exercises.Where(x => ExerciseTrackingPoints.IsSquatVariant(x.GetExerciseId())))
		{
			DoExercise(exercise);
		}
	}

	private static void DoExercise(ExerciseRecord exercise)
	{
		foreach (TrackingSession registration in exercise.GetSets())
		{
			SensorModel sensorModel = registration.GetContext().GetModel();
			StateSnapshot snapshot = registration.GetPrimaryStore();
			ImageProjector projector = exercise.GetSource().GetFormat().GetIndex();
			DoExercise(sensorModel, snapshot, projector);
		}
	}

	private static void DoExercise(SensorModel sensorModel, StateSnapshot snapshot, ImageProjector projector)
	{
		Vector32[] positions = snapshot.GetBlocks();
		Vector32 direction = positions[8] - positions[4];
		direction.Normalize();
		Vector32 leftOrigin = positions[5];
		Vector32 segment = positions[6] - leftOrigin;
		double leftLength = segment.Length();
		Vector32 rightOrigin = positions[9];
		segment = positions[10] - rightOrigin;
		double rightLength = segment.Length();
		JointPoseSet left = CreatePose(sensorModel, true, ref leftOrigin, direction, leftLength);
		// The left arm takes the mirrored template and the right arm the unmirrored one, aimed
		// along the negated direction.
		JointPoseSet right = CreatePose(sensorModel, false, ref rightOrigin, -direction, rightLength);
		ApplyPoses(snapshot, projector, ref left, ref right);
	}

	private static JointPoseSet CreatePose(SensorModel sensorModel, bool mirrored, ref Vector32 origin, Vector32 direction, double scale)
	{
		// Indexing the dictionary returns a copy of the struct, so Translate changes only this
		// copy and the shared templates stay as built. A sensor model other than the two listed
		// throws KeyNotFoundException.
		JointPoseSet pose = mirrored ? JointPoseSet.mirroredPoses[sensorModel] : JointPoseSet.unmirroredPoses[sensorModel];
		// The rotation maps the template's base direction, +X or -X, onto the measured direction.
		Vector42 rotation = Vector42.RotationBetween(pose.baseAngle, direction, null);
		pose.Translate(scale, ref rotation, ref origin);
		return pose;
	}

	private static void ApplyPoses(StateSnapshot snapshot, ImageProjector projector, ref JointPoseSet left, ref JointPoseSet right)
	{
		ApplyPose(snapshot, projector, ref left, 5, 6, 7, 21, 22);
		ApplyPose(snapshot, projector, ref right, 9, 10, 11, 23, 24);
	}

	private static void ApplyPose(StateSnapshot snapshot, ImageProjector projector, ref JointPoseSet pose, int anchorIndex, int first, int second, int third, int fourth)
	{
		Vector32[] positions = snapshot.GetBlocks();
		positions[first] = pose.shoulderPoint;
		positions[second] = pose.elbowPoint;
		positions[third] = pose.wristPoint;
		positions[fourth] = pose.handPoint;
		Vector42[] rotations = snapshot.GetParameters();
		rotations[first] = pose.shoulderRotation;
		rotations[second] = pose.elbowRotation;
		rotations[third] = pose.wristRotation;
		rotations[fourth] = pose.handRotation;
		// Only the four overwritten indices are marked and reprojected; the rest of the snapshot
		// keeps its own states and 2D points.
		MarkInferred(snapshot, new int[] { first, second, third, fourth });
		UpdateProjections(snapshot, projector, new int[] { first, second, third, fourth });
	}

	private static void MarkInferred(StateSnapshot snapshot, int[] indices)
	{
		foreach (int index in indices)
		{
			snapshot.GetTrackStates()[index] = TrackingState.Inferred;
		}
	}

	private static void UpdateProjections(StateSnapshot snapshot, ImageProjector projector, int[] indices)
	{
		foreach (int index in indices)
		{
			Point2D[] elements = snapshot.GetElements();
			Point2D? projected = projector.ProjectPoint(snapshot.GetBlocks()[index]);
			// A point the projector cannot map gets both coordinates set to negative infinity
			// instead of keeping its old 2D value.
			elements[index] = projected.HasValue ? projected.GetValueOrDefault() : new Point2D(double.NegativeInfinity, double.NegativeInfinity);
		}
	}

	private struct JointPoseSet
	{
		/// <summary>
		/// Static fields initialise in declaration order, so these lengths and Axis must stay above
		/// the pose dictionaries, whose Create calls read them.
		/// </summary>
		private static IReadOnlyDictionary<SensorModel, double> upperSegmentLengths = new Dictionary<SensorModel, double>
		{
			{ SensorModel.AzureKinect, 0.27 },
			{ SensorModel.Kinect2, 0.2 }
		};

		private static IReadOnlyDictionary<SensorModel, double> lowerSegmentLengths = new Dictionary<SensorModel, double>
		{
			{ SensorModel.AzureKinect, 0.54 },
			{ SensorModel.Kinect2, 0.3 }
		};

		private static IReadOnlyDictionary<SensorModel, double> handSegmentLengths = new Dictionary<SensorModel, double>
		{
			{ SensorModel.AzureKinect, 0.6 },
			{ SensorModel.Kinect2, 0.3 }
		};

		public static readonly Vector32 Axis = Vector32.UnitY;

		public Vector32 baseAngle;
		public Vector32 shoulderPoint;
		public Vector32 elbowPoint;
		public Vector32 wristPoint;
		public Vector32 handPoint;
		public Vector42 shoulderRotation;
		public Vector42 elbowRotation;
		public Vector42 wristRotation;
		public Vector42 handRotation;

		public static IReadOnlyDictionary<SensorModel, JointPoseSet> unmirroredPoses = new Dictionary<SensorModel, JointPoseSet>
		{
			{ SensorModel.AzureKinect, CreateUnmirrored(SensorModel.AzureKinect) },
			{ SensorModel.Kinect2, CreateUnmirrored(SensorModel.Kinect2) }
		};

		public static IReadOnlyDictionary<SensorModel, JointPoseSet> mirroredPoses = new Dictionary<SensorModel, JointPoseSet>
		{
			{ SensorModel.AzureKinect, CreateMirrored(SensorModel.AzureKinect) },
			{ SensorModel.Kinect2, CreateMirrored(SensorModel.Kinect2) }
		};

		public void Translate(double scale, ref Vector42 rotation, ref Vector32 offset)
		{
			// Scaling comes before rotating, and both come before adding the offset. The template
			// is therefore resized and turned about its own origin, and the anchor itself is
			// neither scaled nor rotated.
			shoulderPoint.Scale(scale);
			elbowPoint.Scale(scale);
			wristPoint.Scale(scale);
			handPoint.Scale(scale);
			shoulderPoint.Rotate(ref rotation);
			elbowPoint.Rotate(ref rotation);
			wristPoint.Rotate(ref rotation);
			handPoint.Rotate(ref rotation);
			shoulderPoint.Add(ref offset);
			elbowPoint.Add(ref offset);
			wristPoint.Add(ref offset);
			handPoint.Add(ref offset);
			// The joint rotations take the same rotation, so they stay consistent with the moved
			// points.
			shoulderRotation.Concatenate(ref rotation);
			elbowRotation.Concatenate(ref rotation);
			wristRotation.Concatenate(ref rotation);
			handRotation.Concatenate(ref rotation);
		}

		private static JointPoseSet CreateUnmirrored(SensorModel sensorModel)
		{
			return Create(false, sensorModel);
		}

		private static JointPoseSet CreateMirrored(SensorModel sensorModel)
		{
			return Create(true, sensorModel);
		}

		private static JointPoseSet Create(bool mirrored, SensorModel sensorModel)
		{
			JointPoseSet pose = default(JointPoseSet);
			Vector32 direction = mirrored ? -Vector32.UnitX : Vector32.UnitX;
			pose.baseAngle = direction;
			pose.shoulderRotation = Vector42.Rotation(Vector32.UnitX, 0.17453292519943295);
			pose.elbowRotation = Vector42.Rotation(Vector32.UnitX, -0.3490658503988659);
			pose.wristRotation = Vector42.Rotation(Vector32.UnitX, -0.3490658503988659) * pose.elbowRotation;
			double handAngle = mirrored ? -0.3490658503988659 : 0.3490658503988659;
			// The hand rotation blends the elbow and wrist rotations by the upper segment's share
			// of the arm: 0.27 / (0.27 + 0.54) = 1/3 for AzureKinect and 0.2 / (0.2 + 0.3) = 0.4
			// for Kinect2. It is then combined with a turn about Z whose sign flips on the
			// mirrored side.
			pose.handRotation = Vector42.Rotation(Vector32.UnitZ, handAngle) * Vector42.Slerp(pose.elbowRotation, pose.wristRotation,
				upperSegmentLengths[sensorModel] / (upperSegmentLengths[sensorModel] + lowerSegmentLengths[sensorModel]));
			// Each joint rotation is combined with the turn that maps Axis (+Y) onto the base
			// direction, so a chain built along Y ends up along +X or -X.
			Vector42 alignment = Vector42.RotationBetween(Axis, pose.baseAngle, null);
			pose.shoulderRotation.Concatenate(alignment);
			pose.elbowRotation.Concatenate(alignment);
			pose.wristRotation.Concatenate(alignment);
			pose.handRotation.Concatenate(alignment);
			// Each point is Axis turned by its joint rotation. The elbow and wrist chain from the
			// previous point by the upper and lower lengths, while the hand is measured from the
			// shoulder with its own length.
			pose.shoulderPoint = Vector32.Rotate(Axis, ref pose.shoulderRotation);
			pose.elbowPoint = pose.shoulderPoint + Vector32.Rotate(Axis, ref pose.elbowRotation) * upperSegmentLengths[sensorModel];
			pose.wristPoint = pose.elbowPoint + Vector32.Rotate(Axis, ref pose.wristRotation) * lowerSegmentLengths[sensorModel];
			pose.handPoint = pose.shoulderPoint + Vector32.Rotate(Axis, ref pose.handRotation) * handSegmentLengths[sensorModel];
			return pose;
		}
	}
}

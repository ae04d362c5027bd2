using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using Gallabex.BaseDataTypes;
using Gallabex.BaseDataTypes.Settings;
using Gallabex.PostureAssessment.TrackingPoints;
using Gallabex.Visualization;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using Xunit;
using Record = Gallabex.CapturedData.Record;

/// <summary>
/// The scene cannot be initialised here: SceneBase.Initialize and OrbitCamera.Initialize need the
/// WPF surface (ISharedSurface hands out a D3DImage), which Mono cannot load. The frame display is
/// therefore checked on the components PostureViewScene builds, set up on a stand-in device and
/// fed the way RefreshScene feeds them.
/// </summary>
public class SceneTests
{
	private static readonly PlaneEquation Floor = new PlaneEquation(new[] { 0.0, 1.0, 0.0, 0.9 });

	private sealed class DeviceService : IGraphicsDeviceService
	{
		public DeviceService(GraphicsDevice device)
		{
			GraphicsDevice = device;
		}

		public event EventHandler<EventArgs> DeviceCreated;
		public event EventHandler<EventArgs> DeviceDisposing;
		public event EventHandler<EventArgs> DeviceLost;
		public event EventHandler<EventArgs> DeviceChangeBegin;
		public event EventHandler<EventArgs> DeviceChangeEnd;

		public GraphicsDevice GraphicsDevice { get; }
	}

	private static PixelRayCache Rays()
	{
		return new PixelRayCache(new Size3(64, 48), new Orientation(1.2, 0.9, 0), null);
	}

	private static Vector32 Joint(int joint, int frame)
	{
		return new Vector32(0.02 * joint - 0.2, 0.05 * joint - 0.8, -2.5 + 0.01 * frame);
	}

	private static ExerciseRecord MakeExercise(out Record record, int frames)
	{
		var part = new ReportState(BodyModelDefinitions.Kinect2Descriptor);
		part.SetFormat(Rays());
		part.SetFilter(Floor);
		record = new Record(new PersonProfile(), part);
		var exercise = new ExerciseRecord(part);
		exercise.SetExerciseId(ExerciseId.Squat);
		exercise.Weight = 30;
		for (int frame = 0; frame < frames; frame++)
		{
			var set = new TrackingSession(part);
			set.SetElapsed(TimeSpan.FromMilliseconds(40 * frame));
			var body = new StateSnapshot(part.GetProvider());
			for (int joint = 0; joint < 25; joint++)
			{
				body.GetBlocks()[joint] = Joint(joint, frame);
				body.GetTrackStates()[joint] = TrackingState.Tracked;
			}
			set.SetPrimaryStore(body);
			exercise.AddSet(set);
		}
		record.AddExercise(exercise);
		return exercise;
	}

	/// <summary>
	/// Crops the set's depth tile to a 12 x 10 body at 1.5 with one pixel, (25, 14), at 1.6.
	/// </summary>
	private static TileView BodyTile(TrackingSession set)
	{
		var depth = new ushort[64 * 48];
		var labels = new byte[64 * 48];
		for (int i = 0; i < depth.Length; i++)
		{
			int x = i % 64;
			int y = i / 64;
			bool body = x >= 20 && x < 32 && y >= 10 && y < 20;
			labels[i] = (byte)(body ? 1 : 0);
			depth[i] = (ushort)(body ? 1500 : 3000);
		}
		depth[14 * 64 + 25] = 1600;
		TileView tile = set.GetMetricsTracker();
		tile.Rebuild(depth, labels, 1, false);
		return tile;
	}

	private static SceneServiceRegistry Services(out GraphicsDevice device)
	{
		var services = new SceneServiceRegistry();
		device = GraphicsDevice.New(SharpDX.Direct3D11.DeviceCreationFlags.None);
		device.SetViewport(0, 0, 640, 480);
		services.AddService<IGraphicsDeviceService>(new DeviceService(device));
		services.AddService<IContentManager>(new ContentManager(services));
		services.AddService<ICameraView>(new OrbitCamera(services));
		return services;
	}

	private static T Ready<T>(T component) where T : RenderComponent
	{
		component.Initialize();
		return component;
	}

	private static void Show(RenderComponent component)
	{
		component.Update();
		component.Draw();
	}

	private static Matrix World(GraphicsDevice device)
	{
		return ((BasicEffect)device.CurrentEffect).World;
	}

	/// <summary>
	/// A part the scene keeps private, read to check what a setting did to it.
	/// </summary>
	private static T Part<T>(PostureViewScene scene, string field)
	{
		return (T)typeof(PostureViewScene).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scene);
	}

	private static void AssertNear(Vector32 expected, Vector3 actual)
	{
		Assert.Equal((float)expected.X, actual.X, 4);
		Assert.Equal((float)expected.Y, actual.Y, 4);
		Assert.Equal((float)expected.Z, actual.Z, 4);
	}

	[Fact]
	public void AFrameOfALoadedRecordReachesTheSkeletonTrackingPointsAndFloor()
	{
		ExerciseRecord exercise = MakeExercise(out Record record, 1);
		var scene = new PostureViewScene();
		scene.LoadRecord(record);
		var forehead = new Vector32(0.1, 0.6, -2.4);
		var reading = new SelectionState();
		reading.SetCurrentItem(new ThemeSet(new TrackedValue(TrackingState.Tracked, forehead), Vector32.Zero));
		var analysis = new PostureSnapshot();
		analysis.SetReadings(new Dictionary<TrackingPointType, SelectionState> { { TrackingPointType.ForeheadCenter, reading } });
		var frame = new ChartItemInfo(exercise, 0, analysis);

		SceneServiceRegistry services = Services(out GraphicsDevice device);
		var skeleton = Ready(new SkeletonRenderer(services));
		var points = Ready(new OverlayRenderer(services) { DisplayMode = TrackingPointsDisplayMode.CurrentPosition });
		var floor = Ready(new CellGrid(services));
		skeleton.BodyState = frame.GetItemShape();
		points.FrameAnalysis = frame.GetOwner();
		floor.Plane = scene.Floor;

		Show(skeleton);
		// The last bone runs from the right ankle (18) to the right foot (19); the top of the unit
		// cylinder lands on the foot.
		AssertNear(Joint(19, 0), Vector3.TransformCoordinate(0.5f * Vector3.UnitY, World(device)));
		Show(points);
		AssertNear(forehead, World(device).TranslationVector);
		Show(floor);
		var gridLines = (Buffer<PositionVertex>)device.VertexBuffers[0];
		Vector3 corner = Vector3.TransformCoordinate(gridLines.Data[0].Position, World(device));
		Assert.Equal(0.9, scene.Floor.W, 6);
		Assert.Equal(0.0, Floor.GetSignedDistance(corner.ToPoint3D()), 4);
	}

	[Fact]
	public void TheCameraZoomsBetweenOneAndFourUnitsFromItsOriginAndMirrors()
	{
		var camera = new OrbitCamera(new SceneServiceRegistry());
		camera.RotationOrigin = new Vector3(0, 0, -3);
		camera.SetPose(Vector3.Zero, new Vector3(0, 0, -2));

		for (int i = 0; i < 20; i++)
		{
			camera.ZoomIn();
		}
		Assert.Equal(-2f, camera.Position.Z, 4);
		for (int i = 0; i < 20; i++)
		{
			camera.ZoomOut();
		}
		Assert.Equal(1f, camera.Position.Z, 4);

		var right = new Vector3(1, 0, -3);
		float x = Vector3.TransformCoordinate(right, camera.View).X;
		Assert.True(x > 0);
		camera.Mirror = true;
		Assert.Equal(-x, Vector3.TransformCoordinate(right, camera.View).X, 4);
	}

	[Fact]
	public void TheSceneSetsItsCameraFromTheRecordAndFromLookAtPoints()
	{
		MakeExercise(out Record record, 1);
		var tilted = new PlaneEquation(new[] { 0.0, 0.8, 0.6, 0.9 });
		record.GetFirstScanPart().SetFilter(tilted);
		var scene = new PostureViewScene();
		var camera = Part<OrbitCamera>(scene, "cameraSystem");

		scene.LoadRecord(record);
		Assert.Equal(0.9f, camera.VerticalFovRadians, 5);
		AssertNear(tilted.GetNormal(), camera.UpDirection);
		scene.AlignToFloorPlane = false;
		Assert.Equal(Vector3.Up, camera.UpDirection);

		scene.SetCameraLookAtPoints(new Vector32(1, 0, 0), new Vector32(0, 0, -3));
		Assert.Equal(new Vector3(1, 0, 0), camera.Position);
		AssertNear(new Vector32(0, 0, -1), camera.ViewDirection);
		scene.ResetScene();
		Assert.Equal(Vector3.Zero, camera.Position);
		Assert.False(scene.Floor.IsValid);
	}

	[Fact]
	public void ViewTogglesAndTheStyleSettingsReachTheSceneParts()
	{
		var scene = new PostureViewScene();
		scene.BodyPointsVisible = true;
		scene.BodyVisible = false;
		Assert.False(Part<BodyJointRenderer>(scene, "bodyPlot").Visible);
		Assert.True(scene.BodyPointsVisible);
		scene.BodyVisible = true;
		Assert.True(scene.BodyPointsVisible);
		scene.TrackingPointsDisplayMode = TrackingPointsDisplayMode.WholeTrajectory;
		Assert.True(Part<PlaneShadowRenderer>(scene, "trackingPointsDisplayProjectionPoint").Visible);

		var style = new VisualizationStyleSettings();
		style.SetPrimarySmoothing(VisualizationSmoothing.Aggressive);
		style.SetSecondarySmoothing(VisualizationSmoothing.None);
		style.SetPrimaryColor(VisualizationColor.Gray);
		style.SetSecondaryColor(VisualizationColor.Blue);
		scene.ApplySettings(style);
		var depthMap = Part<DepthSmoothingRenderer>(scene, "bodyDepthMap");
		Assert.Equal(DepthSmoothingMode.Mean5x5, depthMap.SmoothingMode);
		Assert.Equal(0, depthMap.TemporalAveragingVicinity);
		Assert.True(scene.FloorVisible);
		Assert.Equal(new Color(0xFF9100), Part<CellGrid>(scene, "floorPlane").PlaneColor);
		Assert.True(scene.BackWallVisible);
		Assert.Equal(new Color((byte)0x50), Part<FloorGridOverlay>(scene, "backWallPlot").PlaneColor);

		style.SetPrimarySmoothing(VisualizationSmoothing.Normal);
		style.SetPrimaryColor(VisualizationColor.None);
		style.SetSecondaryColor(VisualizationColor.None);
		scene.ApplySettings(style);
		Assert.Equal(DepthSmoothingMode.Gaussian5x5, depthMap.SmoothingMode);
		Assert.False(scene.FloorVisible);
		Assert.False(scene.BackWallVisible);
	}

	[Fact]
	public void TheFeetDirectionsChoiceIsKeptForTheNextScene()
	{
		var first = new PostureViewScene();
		first.FeetDirectionsVisible = true;
		try
		{
			Assert.True(new PostureViewScene().FeetDirectionsVisible);
		}
		finally
		{
			first.FeetDirectionsVisible = false;
		}
		Assert.False(new PostureViewScene().FeetDirectionsVisible);
	}

	[Fact]
	public void APixelAndItsDepthGiveAPointThatProjectsBackOntoThePixel()
	{
		// A ray table with radial distortion, which the projector must undo.
		var table = new Point2D[64 * 48];
		for (int row = 0; row < 48; row++)
		{
			for (int column = 0; column < 64; column++)
			{
				double x = Math.Tan(0.6) / 64 * (2 * column - 64);
				double y = Math.Tan(0.45) / 48 * (48 - 2 * row);
				double scale = 1 + 0.1 * (x * x + y * y);
				table[row * 64 + column] = new Point2D(x * scale, y * scale);
			}
		}
		var rays = new PixelRayCache(new Size3(64, 48), new Orientation(1.2, 0.9, 0), table);

		Vector32 point = rays.GetRay(9, 40, FixedValue.FromDouble(1.5));
		Point2D? pixel = rays.FindPoint(point);

		Assert.Equal(-1.5, point.Z, 9);
		Assert.InRange(pixel.Value.X, 8.95, 9.05);
		Assert.InRange(pixel.Value.Y, 39.95, 40.05);
		Assert.Null(rays.FindPoint(new Vector32(0.1, 0.1, 0)));
		Assert.Null(rays.FindPoint(new Vector32(5, 0, -1)));
	}

	[Fact]
	public void TheBodysDepthTileBecomesASmoothedMesh()
	{
		ExerciseRecord exercise = MakeExercise(out _, 1);

		TileView tile = BodyTile(exercise.GetSets()[0]);

		Assert.Equal(new Size3(12, 10), tile.GetCellGrid());
		Assert.Equal(-1.6, tile.GetCellAt(25, 14).Value.Z, 9);
		Assert.Equal(Rays().GetRay(25, 14, 1.6).X, tile.GetCellAt(25, 14).Value.X, 9);
		Assert.Null(tile.GetCellAt(19, 14));

		SceneServiceRegistry services = Services(out GraphicsDevice device);
		var mesh = Ready(new DepthSmoothingRenderer(services));
		mesh.SmoothingMode = DepthSmoothingMode.Gaussian5x5;
		mesh.SetSampleWindow(exercise.GetSets(), 0);
		Show(mesh);

		// 11 x 9 cells of two triangles; the spike is pulled towards its neighbours by the
		// Gaussian: (1500 * 256 + 100 * 36) / 256 = 1514.
		Assert.Equal(198, device.LastPrimitiveCount);
		var vertices = (Buffer<VertexPositionNormal>)device.VertexBuffers[0];
		Assert.Equal(-1.514f, vertices.Data[4 * 12 + 5].Position.Z, 4);
		Assert.Equal(-1.5f, vertices.Data[0].Position.Z, 4);
	}

	[Fact]
	public void TheFacePointsSitOnTheDepthMapAndTurnRedOnceComplete()
	{
		var part = new ReportState(BodyModelDefinitions.Kinect2WithFaceDescriptor);
		part.SetFormat(Rays());
		TileView tile = BodyTile(new TrackingSession(part));
		var body = new StateSnapshot(part.GetProvider());
		for (int i = 0; i < 5; i++)
		{
			body.GetExtras()[i] = new Point2D(21 + i, 12);
		}
		body.GetProgresses()[11] = JointState.Full;
		SceneServiceRegistry services = Services(out GraphicsDevice device);
		var points = Ready(new BodyJointRenderer(services));
		points.BodyState = body;
		points.BodyDepthMap = tile;

		Show(points);

		// The fifth point, drawn last, is one of the two that turn red once feature 11 is complete.
		var effect = (BasicEffect)device.CurrentEffect;
		Assert.Equal(5, device.DrawCount);
		AssertNear(tile.GetCellAt(25, 12).Value, effect.World.TranslationVector);
		Assert.Equal(Color.Red.ToVector4(), effect.DiffuseColor);
	}

	/// <summary>
	/// Playing is left out: its ticker needs a DispatcherTimer, which Mono's WindowsBase does not
	/// implement.
	/// </summary>
	[Fact]
	public void ThePlayerStepsThroughTheFramesAndChangesSpeed()
	{
		ExerciseRecord exercise = MakeExercise(out Record record, 5);
		var scene = new PostureViewScene();
		var frames = PostureFrameSequence.Create(exercise, new TrackingPointEvaluator(record), null, null);
		var player = new PlaybackController(exercise, scene, Dispatcher.CurrentDispatcher, frames);

		Assert.Equal(1, player.CurrentFrameNumber);
		Assert.Same(player.CurrentFrameData, scene.FrameToDisplay);
		Assert.False(player.PreviousFrameCommand.CanExecute(null));
		player.NextFrameCommand.Execute(null);
		Assert.Equal(2, player.CurrentFrameNumber);
		Assert.Equal(TimeSpan.FromMilliseconds(40), player.CurrentFrameTime);
		Assert.Equal(1, player.CurrentFrameData.GetIndex());
		Assert.Same(player.CurrentFrameData, scene.FrameToDisplay);
		player.LastFrameCommand.Execute(null);
		Assert.Equal(5, player.CurrentFrameNumber);
		Assert.False(player.NextFrameCommand.CanExecute(null));
		player.FirstFrameCommand.Execute(null);
		Assert.Equal(1, player.CurrentFrameNumber);
		player.CurrentFrameNumber = 99;
		Assert.Equal(5, player.CurrentFrameNumber);

		for (int i = 0; i < 5; i++)
		{
			player.IncreasePlaybackRateCommand.Execute(null);
		}
		Assert.Equal(10m, player.PlaybackRate);
		Assert.False(player.IncreasePlaybackRateCommand.CanExecute(null));
		player.PlaybackRate = 0.3m;
		player.DecreasePlaybackRateCommand.Execute(null);
		Assert.Equal(0.2m, player.PlaybackRate);
		player.PlaybackRate = 0.3m;
		player.IncreasePlaybackRateCommand.Execute(null);
		Assert.Equal(0.5m, player.PlaybackRate);
	}

	[Fact]
	public void TheAudioExplanationShowsItsStateRemainingTimeAndProgress()
	{
		string folder = Path.Combine(Path.GetTempPath(), "SceneTests" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		try
		{
			// 2.5 s of silence: 8000 samples a second, 8 bits, mono.
			using (var writer = new BinaryWriter(File.Create(Path.Combine(folder, "a.wav"))))
			{
				writer.Write("RIFF".ToCharArray());
				writer.Write(36 + 20000);
				writer.Write("WAVEfmt ".ToCharArray());
				writer.Write(16);
				writer.Write((short)1);
				writer.Write((short)1);
				writer.Write(8000);
				writer.Write(8000);
				writer.Write((short)1);
				writer.Write((short)8);
				writer.Write("data".ToCharArray());
				writer.Write(20000);
				for (int i = 0; i < 20000; i++)
				{
					writer.Write((byte)128);
				}
			}
			var context = new ExplanationPlayer();
			context.SetExplanationFolderPath(folder);
			var explanation = new PlaybackViewModel(context);
			var changes = new List<string>();
			explanation.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

			Assert.False(explanation.IsPlaying);
			Assert.Equal(TimeSpan.FromSeconds(3), explanation.RemainingTime);
			explanation.TogglePlayingCommand.Execute(null);
			Assert.True(explanation.IsPlaying);
			Assert.Contains(StringTable.Resolve(1922819150), changes);
			DateTime deadline = DateTime.UtcNow.AddSeconds(3);
			while (explanation.RemainingTime == TimeSpan.FromSeconds(3) && DateTime.UtcNow < deadline)
			{
				System.Threading.Thread.Sleep(20);
			}
			Assert.InRange(explanation.RemainingTime, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2));
			Assert.InRange(explanation.PlaybackProgress, 0.001, 0.99);
			explanation.TogglePlayingCommand.Execute(null);

			Assert.False(explanation.IsPlaying);
			Assert.Equal(TimeSpan.FromSeconds(3), explanation.RemainingTime);
			Assert.Equal(0d, explanation.PlaybackProgress);
			explanation.Dispose();
		}
		finally
		{
			Directory.Delete(folder, true);
		}
	}

	[Fact]
	public void ASetsSceneStateReadsBackUpToItsDepthTileWhichNeedsWpf()
	{
		ExerciseRecord exercise = MakeExercise(out _, 1);
		TrackingSession set = exercise.GetSets()[0];
		set.SetElapsed(TimeSpan.FromSeconds(1.25));
		set.SetFirstLayer(Floor);
		set.GetSecondaryStore().GetBlocks()[3] = new Vector32(0.1, 0.2, -2);
		BodyTile(set);
		var pool = new ArrayPool<byte>(4, 1 << 16);
		var stream = new MemoryStream();

		// The depth tile goes through WPF's PNG encoder, which Mono does not have.
		Exception missingWpf = Xunit.Record.Exception(() => new BinaryWriter(stream).WriteSceneState(set, pool));
		Assert.Contains("PresentationCore", missingWpf.ToString());
		stream.Position = 0;
		var copy = new TrackingSession(set.GetContext());
		Assert.ThrowsAny<Exception>(() => new BinaryReader(stream).ReadSceneState(copy, pool));

		Assert.Equal(TimeSpan.FromSeconds(1.25), copy.GetElapsed());
		Assert.Equal(0.9, copy.GetFirstLayer().W, 6);
		Assert.False(copy.GetSecondLayer().IsValid);
		Assert.Equal(0.2, copy.GetSecondaryStore().GetBlocks()[3].Y, 6);
	}
}

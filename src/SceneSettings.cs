/// <summary>
/// Scene settings.
/// </summary>
internal sealed class SceneSettings
{
	/// <summary>
	/// Coordinate system mode.
	/// </summary>
	private CaptureMode coordinateSystem;

	/// <summary>
	/// The floor surface plane.
	/// </summary>
	private FloorPlane floorPlane;

	/// <summary>
	/// Measurement unit: either m for meter or mm for millimeters.
	/// </summary>
	private string measurementUnit = StringTable.Resolve(1922818992);

	/// <summary>
	/// Create SceneSettings instance.
	/// </summary>
	public SceneSettings()
		: base()
	{
	}

	/// <summary>
	/// Gets or sets the coordinate system mode.
	/// </summary>
	public CaptureMode CoordinateSystem
	{
		get
		{
			return coordinateSystem;
		}
		set
		{
			coordinateSystem = value;
		}
	}

	/// <summary>
	/// Gets or sets measurement unit: either m for meter or mm for millimeters.
	/// </summary>
	/// <value>The measurement unit.</value>
	public string MeasurementUnit
	{
		get
		{
			return measurementUnit;
		}
		set
		{
			// No check is made here: any string, null included, replaces the table-resolved
			// default, so readers of MeasurementUnit cannot rely on it being one of the two
			// documented units.
			measurementUnit = value;
		}
	}

	/// <summary>
	/// Gets or sets the floor surface plane.
	/// </summary>
	/// <value>The floor surface plane.</value>
	public FloorPlane FloorPlane
	{
		get
		{
			return floorPlane;
		}
		set
		{
			floorPlane = value;
		}
	}
}

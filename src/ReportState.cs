/*
 * Mutable holder of report settings built around a descriptor fixed at construction, with six
 * further fields set through accessors. Duplicate creates a new state with the same descriptor and
 * then lets CopyTo carry every other field across. ICloneable.Clone returns that duplicate.
 */
using System;
using System.Runtime.CompilerServices;

public sealed class ReportState : ICloneable
{
	/// <summary>
	/// This field is readonly and has no setter, so CopyTo leaves it alone. Only Duplicate passes
	/// it on, through the constructor.
	/// </summary>
	private readonly BodyModelDescriptor provider;

	private SensorModel model;
	private string title;
	private string label;
	private PixelRayCache format;
	private PlaneEquation filter;
	private ParticleFrame background;

	public ReportState(BodyModelDescriptor a)
	{
		this.provider = a;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public BodyModelDescriptor GetProvider()
	{
		return this.provider;
	}

	public SensorModel GetModel()
	{
		return this.model;
	}
	public void SetModel(SensorModel value)
	{
		this.model = value;
	}

	public string GetTitle()
	{
		return this.title;
	}
	public void SetTitle(string value)
	{
		this.title = value;
	}

	public string GetLabel()
	{
		return this.label;
	}
	public void SetLabel(string value)
	{
		this.label = value;
	}

	public PixelRayCache GetFormat()
	{
		return this.format;
	}
	public void SetFormat(PixelRayCache value)
	{
		this.format = value;
	}

	public PlaneEquation GetFilter()
	{
		return this.filter;
	}
	public void SetFilter(PlaneEquation value)
	{
		this.filter = value;
	}

	public ParticleFrame Background
	{
	  get { return this.background; }
	  set { this.background = value; }
	}

	/// <summary>
	/// Leaves this instance unchanged and returns a separate object.
	/// </summary>
	[System.Diagnostics.Contracts.Pure]
	public ReportState Duplicate()
	{
		ReportState copy = new ReportState(this.GetProvider());
		// Runs after construction, so the copy takes the provider from the constructor and
		// everything else from here.
		this.CopyTo(copy);
		return copy;
	}

	object ICloneable.Clone()
	{
		return this.Duplicate();
	}

	/// <summary>
	/// Overwrites all six settable fields of the target with this state's values, nulls included.
	/// The target keeps its own provider.
	/// </summary>
	public void CopyTo(ReportState target)
	{
		target.SetModel(this.GetModel());
		target.SetLabel(this.GetLabel());
		target.SetTitle(this.GetTitle());
		target.SetFormat(this.GetFormat());
		target.SetFilter(this.GetFilter());
		target.Background = this.Background;
	}
}

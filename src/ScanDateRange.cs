using System;

/// <summary>
/// An immutable pair of optional start and end dates, each with a display label. Either date may be
/// null, and no order between them is enforced.
/// </summary>
public sealed class ScanDateRange
{
	private readonly DateTime? startDate;
	private readonly string startLabel;
	private readonly DateTime? endDate;
	private readonly string endLabel;

	#region Konstruktoren

	/// <summary>
	/// Initializes a new instance of the <see cref="ScanDateRange"/> class.
	/// </summary>
	/// <param name="startDate">The start date.</param>
	/// <param name="startLabel">The start label.</param>
	/// <param name="endDate">The end date.</param>
	/// <param name="endLabel">The end label.</param>
	public ScanDateRange(DateTime? startDate, string startLabel, DateTime? endDate, string endLabel)
	{
		this.startDate = startDate;
		this.startLabel = startLabel;
		this.endDate = endDate;
		this.endLabel = endLabel;
	}
	#endregion


	public DateTime? GetStartDate()
	{
		return this.startDate;
	}

	public string GetStartLabel()
	{
		return this.startLabel;
	}

	public DateTime? GetEndDate()
	{
		return this.endDate;
	}

	public string GetEndLabel()
	{
		return this.endLabel;
	}
}

/*
 * Draws the summary page of a PDF report with PdfSharp. DrawBody draws a general-information
 * table, a body discomfort chart, a table of contents and a one-row estimated-height-loss table.
 * Values come from the captured record and the assessment bundle, and labels are localized for the
 * page culture. Each value getter returns an empty string when its source is null or unset, so
 * missing data leaves a blank cell.
 */
using PdfSharp.Drawing;

using Gallabex.Reports.Drawing;
using Gallabex.Reports.Properties;

public sealed partial class SummaryReportPage : ReportPage
{
	/// <summary>
	/// May be null; every getter that reads it checks for that first.
	/// </summary>
	private readonly Gallabex.CapturedData.Record Record;

	public SummaryReportPage(Gallabex.CapturedData.Record record, Gallabex.PostureAssessment.AssessmentBundle bundle, System.Globalization.CultureInfo culture, string reportSubTitle)
		: base(bundle, culture, reportSubTitle)
	{
		this.Record = record;
	}

	#region ReportPage

	protected override string HeaderText
		=> this.Localize(() => Resources.AssessmentSummaryPage);

	/// <summary>
	/// Each part is placed at fixed coordinates from PagePadding, so the calls do not position one
	/// another; their order matters only where drawings overlap.
	/// </summary>
	protected override void DrawBody(XGraphics xg, DrawContext context)
	{
		this.__DrawGeneralInfoAboutTest__(xg);
		this.__DrawBodyDiscomfortAreas__(xg);
		this.__DrawTocTable__(xg);
		this.__DrawExtraContent__(xg);
	}

	private void __DrawTocTable__(XGraphics xg)
	{
		var margins = ReportStyle.PagePadding;
		// Two columns and 8 rows: row 0 is a header spanning both columns, and rows 1 to 7 pair a
		// page title with "Page" plus that page class's static PageNumber. Style setters apply to
		// the DrawCellText calls that follow them. Vertical rules at boundaries 0 and 2 are the
		// outer edges of the two-column table, so no rule separates the columns.
		new Table(xg, margins.Left + 20, margins.Top + 17, 2, 8)
			.SetColumnWidths(new double[] { 60, 20 })
			.SetRowHeights(ReportStyle.SmallTextSize)
			.SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance)
			.SetAlignment(CellAlignment.Center)
			.SetTextStyle(ReportStyle.InverseBoldStyle)
			.SetBackground(ReportStyle.PrimaryColor)
			.DrawCellText(0, 0, this.Localize(() => Resources.TableOfContent), 2, 1)
			.SetAlignment(CellAlignment.Left)
			.SetTextStyle(ReportStyle.NormalLabelStyle)
			.SetBackground(null)
			.DrawCellText(0, 1, this.Localize(() => Resources.StandingPostureFrontViewPage), 1, 1)
			.DrawCellText(1, 1, this.Localize(() => Resources.Page) + " " + StandingPostureFrontViewPage.PageNumber, 1, 1)
			.DrawCellText(0, 2, this.Localize(() => Resources.StandingPostureSideViewPage), 1, 1)
			.DrawCellText(1, 2, this.Localize(() => Resources.Page) + " " + StandingSideViewPage.PageNumber, 1, 1)
			.DrawCellText(0, 3, this.Localize(() => Resources.StandingBalanceBilateralPage), 1, 1)
			.DrawCellText(1, 3, this.Localize(() => Resources.Page) + " " + StandingBalanceBilateralPage.PageNumber, 1, 1)
			.DrawCellText(0, 4, this.Localize(() => Resources.StandingBalanceUnilateralPage), 1, 1)
			.DrawCellText(1, 4, this.Localize(() => Resources.Page) + " " + BalancePage.PageNumber, 1, 1)
			.DrawCellText(0, 5, this.Localize(() => Resources.StandingSideBendPage), 1, 1)
			.DrawCellText(1, 5, this.Localize(() => Resources.Page) + " " + StandingSideBendReport.PageNumber, 1, 1)
			.DrawCellText(0, 6, this.Localize(() => Resources.DoubleLegSquatPage), 1, 1)
			.DrawCellText(1, 6, this.Localize(() => Resources.Page) + " " + DoubleLegSquatPage.PageNumber, 1, 1)
			.DrawCellText(0, 7, this.Localize(() => Resources.SingleLegSquatPage), 1, 1)
			.DrawCellText(1, 7, this.Localize(() => Resources.Page) + " " + SquatPage.PageNumber, 1, 1)
			.SetLineStyle(ReportStyle.GridLine)
			.DrawVerticalRules(0, 0, int.MaxValue)
			.DrawVerticalRules(2, 0, int.MaxValue)
			.DrawHorizontalRulesInRange(0, int.MaxValue, 0, int.MaxValue);
	}

	private void __DrawGeneralInfoAboutTest__(XGraphics xg)
	{
		var margins = ReportStyle.PagePadding;
		// Row 0 is a spanning header and rows 1 to 9 hold label and value pairs. The labels are
		// drawn on light gray, and the background is then cleared so the value cells stay
		// unshaded.
		new Table(xg, margins.Left + 20, margins.Top + 60, 2, 10)
			.SetColumnWidths(new double[] { 45, 60 })
			.SetRowHeights(ReportStyle.SmallTextSize)
			.SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance)
			.SetAlignment(CellAlignment.Center)
			.SetTextStyle(ReportStyle.InverseBoldStyle)
			.SetBackground(ReportStyle.PrimaryColor)
			.DrawCellText(0, 0, this.Localize(() => Resources.GeneralInfoAboutScanTableTitle), 2, 1)
			.SetAlignment(CellAlignment.Left)
			.SetTextStyle(ReportStyle.NormalLabelStyle)
			.SetBackground(XColors.LightGray)
			.DrawCellText(0, 1, this.Localize(() => Gallabex.Questionnaire.Properties.Resources.GenderLabel), 1, 1)
			.DrawCellText(0, 2, this.Localize(() => Gallabex.Questionnaire.Properties.Resources.AgeLabel), 1, 1)
			.DrawCellText(0, 3, this.Localize(() => Gallabex.Questionnaire.Properties.Resources.WeightLabel), 1, 1)
			.DrawCellText(0, 4, this.Localize(() => Resources.DiscomfortAreasLabel), 1, 1)
			.DrawCellText(0, 5, this.Localize(() => Resources.HasHadAFallLabel), 1, 1)
			.DrawCellText(0, 6, this.Localize(() => Resources.ApproxHeightCmLabel), 1, 1)
			.DrawCellText(0, 7, this.Localize(() => Resources.BodyMassIndexLabel), 1, 1)
			.DrawCellText(0, 8, this.Localize(() => Resources.CapturedAtOriginalLabel), 1, 1)
			.DrawCellText(0, 9, this.Localize(() => Resources.CapturedAtUtcLabel), 1, 1)
			.SetBackground(null)
			.DrawCellText(1, 1, this.__GetGender__(), 1, 1)
			.DrawCellText(1, 2, this.__GetAge__(), 1, 1)
			.DrawCellText(1, 3, this.__GetWeight__(), 1, 1)
			.DrawCellText(1, 4, this.__GetBodyDiscomfortAreasDescription__(), 1, 1)
			.DrawCellText(1, 5, this.__GetHadFall__(), 1, 1)
			.DrawCellText(1, 6, this.__GetApproximateHeightCmAsString__(), 1, 1)
			.DrawCellText(1, 7, this.__GetBodyMassIndexAsString__(), 1, 1)
			.DrawCellText(1, 8, this.__GetCapturedAtStringOriginalFormat__(), 1, 1)
			.DrawCellText(1, 9, this.__GetCapturedAtStringInUniversalTime__(), 1, 1)
			.SetLineStyle(ReportStyle.GridLine)
			.DrawVerticalRules(0, 0, int.MaxValue)
			.DrawVerticalRules(2, 0, int.MaxValue)
			.DrawHorizontalRulesInRange(0, int.MaxValue, 0, int.MaxValue);
	}

	/// <summary>
	/// The estimated height loss, in a one-row table under the general information.
	/// </summary>
	private void __DrawExtraContent__(XGraphics xg)
	{
		var margins = ReportStyle.PagePadding;
		// A null anywhere in this chain leaves the value cell empty; otherwise the value is shown
		// as a percent with 1 decimal.
		var value = this.Bundle?.GetStandStill()?.GetStandingHeight()?.Value;
		// The y offset puts this table 8 units below the 10-row general table, which starts at Top
		// + 60 with the same row height; with a SmallTextSize of 5 that is Top + 118.
		new Table(xg, margins.Left + 20, margins.Top + 60 + 10 * ReportStyle.SmallTextSize + 8, 2, 1)
			.SetColumnWidths(new double[] { 45, 60 })
			.SetRowHeights(ReportStyle.SmallTextSize)
			.SetCellPadding(ReportStyle.BorderWidth, ReportStyle.Tolerance)
			.SetAlignment(CellAlignment.Left)
			.SetTextStyle(ReportStyle.NormalLabelStyle)
			.SetBackground(XColors.LightGray)
			.DrawCellText(0, 0, this.Localize(() => Resources.EstimatedHeightLoss), 1, 1)
			.SetBackground(null)
			.DrawCellText(1, 0, value.HasValue ? NumberFormatting.FormatPercent(value.Value, 1, this.Culture) : string.Empty, 1, 1)
			.SetLineStyle(ReportStyle.GridLine)
			.DrawVerticalRules(0, 0, int.MaxValue)
			.DrawVerticalRules(2, 0, int.MaxValue)
			.DrawHorizontalRulesInRange(0, int.MaxValue, 0, int.MaxValue);
	}

	/// <summary>
	/// Unlike the weight getter, this does not guard against GetSubject returning null.
	/// </summary>
	private string __GetGender__()
		=> this.Record == null ? string.Empty : EnumHelper.GetEnumDisplayName(this.Record.GetSubject().GetGender(), this.Culture);

	private string __GetAge__()
	{
		if (this.Record == null)
		{
			return string.Empty;
		}

		var value = this.Record.GetSubject().GetAge();
		if (!value.HasValue)
		{
			return string.Empty;
		}

		return value.Value.ToString(this.Culture);
	}


	private string __GetWeight__()
	{
		// The null-conditional chain also covers a null subject, giving an empty cell.
		var value = this.Record?.GetSubject()?.GetWeight();
		if (!value.HasValue)
		{
			return string.Empty;
		}

		return value.Value.ToString(this.Culture);
	}

	private string __GetBodyDiscomfortAreasDescription__()
	{
		// A null collection gives an empty cell and an empty one gives "No"; any areas give "Yes"
		// plus a pointer to the body chart drawn by __DrawBodyDiscomfortAreas__.
		var areas = this.__GetBodyDiscomfortAreas__();
		if (areas == null)
		{
			return string.Empty;
		}

		if (areas.Count == 0)
		{
			return this.Localize(() => Resources.No);
		}

		return this.Localize(() => Resources.Yes) + " " + this.Localize(() => Resources.SeeRightBodyChart);
	}

	private string __GetHadFall__()
	{
		if (this.Record == null)
		{
			return string.Empty;
		}

		// Three states: unset gives an empty cell, false gives "No", and true gives "Yes".
		var value = this.Record.GetSubject().GetHasFalls();
		if (!value.HasValue)
		{
			return string.Empty;
		}

		if (!value.Value)
		{
			return this.Localize(() => Resources.No);
		}

		return this.Localize(() => Resources.Yes);
	}

	private string __GetApproximateHeightCmAsString__()
	{
		// The value is multiplied by 100 and rounded to a whole number for the height-in-cm row;
		// for example, 1.734 becomes 173.
		var value = this.Bundle?.GetStandStill()?.ComputeTotalDeviation();
		if (!value.HasValue)
		{
			return string.Empty;
		}

		return System.Math.Round(value.Value * 100).ToString(this.Culture);
	}

	private string __GetBodyMassIndexAsString__()
	{
		// Rounded to 2 decimals for the body-mass-index row; for example, 23.456 becomes 23.46.
		var value = this.Bundle?.GetStandStill()?.ComputeNormalizedDeviation();
		if (!value.HasValue)
		{
			return string.Empty;
		}

		return System.Math.Round(value.Value, 2).ToString(this.Culture);
	}

	private string __GetCapturedAtStringInUniversalTime__()
	{
		if (this.Record == null)
		{
			return string.Empty;
		}

		// The UTC time and the original time share one format through __GetCapturedAtString__.
		return __GetCapturedAtString__(this.Record.GetCapturedAtUtc());
	}

	private string __GetCapturedAtStringOriginalFormat__()
	{
		if (this.Record == null)
		{
			return string.Empty;
		}

		return __GetCapturedAtString__(this.Record.GetCapturedAtDateTime());
	}

	private string __GetCapturedAtString__(System.DateTime dateTime)
	{
		// In .NET custom formats the ':' stands for the culture's time separator, while '.' is
		// literal, so the time part can vary with the culture.
		var format = "dd.MM.yyyy HH:mm:ss";
		return dateTime.ToString(format, this.Culture);
	}

	private void __DrawBodyDiscomfortAreas__(XGraphics xg)
	{
		var areas = this.__GetBodyDiscomfortAreas__();
		// When Record is null the whole chain yields null and the gender falls back to Unknown;
		// the chart also accepts null areas.
		var userGender = this.Record?.GetSubject().GetGender() ?? Gallabex.BaseDataTypes.Gender.Unknown;
		// The fixed rectangle sits to the right of the tables, which is where the "see right body
		// chart" text points.
		XGraphicsExtensions.DrawFitted(new DiscomfortSection(areas, userGender), xg, new XRect(/*x:*/180, /*y:*/35, /*width:*/100, /*height:*/140), true);
	}
	/// <summary>
	/// Returns null when Record is null; callers treat null as "no data" rather than as "no areas".
	/// </summary>
	private System.Collections.Generic.IReadOnlyCollection<Gallabex.BaseDataTypes.DiscomfortArea> __GetBodyDiscomfortAreas__() => this.Record?.GetSubject().GetMeasurements();
	#endregion
}

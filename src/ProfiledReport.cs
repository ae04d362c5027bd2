/*
 * Keeps an exercise report's trajectory profile and two series built from a trajectory. GetItems
 * turns the profile's values into a hull, and GetTotalValue returns that hull's area. Initialize
 * builds the first and second series from the series it is given and registers both through
 * AddRecords. It does not set the profile, so SetProfile has to be called separately.
 */
using System.Collections.Generic;
using Gallabex.BaseDataTypes;

public abstract class ProfiledReport : ExerciseReportBase
{
    private TrajectorySeries profile;

    private DerivativeSeries firstEntry;

    private MidpointSlopeSeries secondEntry;

    protected ProfiledReport(ExerciseId exerciseId, string title) : base(exerciseId, title)
    {
    }

    #region Methods

    public TrajectorySeries GetProfile()
    {
        var @this = this;

        return @this.profile;
    }

    protected void SetProfile(TrajectorySeries value)
    {
        profile = value;
    }

    public DerivativeSeries GetFirstEntry()
    {
        var @this = this;

        return @this.firstEntry;
    }

    protected void SetFirstEntry(DerivativeSeries value)
    {
        firstEntry = value;
    }

    public MidpointSlopeSeries GetSecondEntry()
    {
        var @this = this;

        return @this.secondEntry;
    }

    protected void SetSecondEntry(MidpointSlopeSeries value)
    {
        secondEntry = value;
    }

    public double GetTotalValue()
    {
        var result = HullBuilder.PolygonArea(GetItems());

        return result;
    }

    public IReadOnlyList<Point2D> GetItems()
    {
        // This dereferences the profile, so SetProfile must have been called before GetItems or
        // GetTotalValue.
        var result = HullBuilder.BuildHull(GetProfile().Value.GetValues());

        return result;
    }

    protected void Initialize(TrajectorySeries series)
    {
        SetFirstEntry(new DerivativeSeries(StringTable.Resolve(1922771890), series));

        SetSecondEntry(new MidpointSlopeSeries(StringTable.Resolve(1922771856), series));

        // The series are registered in this order, the first entry before the second.
        AddRecords(new List<ExerciseBase> { GetFirstEntry(), GetSecondEntry() });
    }

    #endregion
}

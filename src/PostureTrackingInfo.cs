using System.Collections.Generic;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

/// <summary>
/// 动作阶段输入
/// </summary>
public sealed class PostureTrackingInfo
{
    /// <summary>
    /// 当前动作编号
    /// </summary>
    public ExerciseId CurrentExercise;

    /// <summary>
    /// 关键身体部位
    /// </summary>
    public TrackingPointType PrimaryPoint;

    /// <summary>
    /// 关键身体部位
    /// </summary>
    public TrackingPointType SecondaryPoint;

    /// <summary>
    /// 跟踪轴
    /// </summary>
    public AxisChoice Tracking;

    /// <summary>
    /// 获取关键身体部位列表
    /// </summary>
    public IReadOnlyList<TrackingPointType> GetTrackedPoints()
    {
        // Built fresh on each call, so it holds the field values at call time.
        var ans = new List<TrackingPointType>();

        // Always two entries, primary first; equal points are kept twice.
        ans.Add(this.PrimaryPoint);
        ans.Add(this.SecondaryPoint);

        return ans;
    }

}

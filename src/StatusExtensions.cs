/// <summary>
/// Treats both Completed and Aborted scans as finished, whether the scan succeeded or stopped.
/// </summary>
internal static class StatusExtensions
{
    public static bool IsFinished(this ArmsCrossedExercise.ArmsCrossedState.ScanStatus status)
    {
        return status == ArmsCrossedExercise.ArmsCrossedState.ScanStatus.Completed
            || status == ArmsCrossedExercise.ArmsCrossedState.ScanStatus.Aborted;
    }
}

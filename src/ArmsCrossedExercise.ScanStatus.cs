internal sealed partial class ArmsCrossedExercise
{
    public sealed partial class ArmsCrossedState
    {
        /// <summary>
        /// Values follow declaration order from 0, so reordering the members changes them.
        /// </summary>
        public enum ScanStatus
        {
            JointsMissing,
            HandsMissing,
            InvalidPose,
            ArmsInside,
            ArmsOutside,
            Completed,
            Aborted
        }
    }
}

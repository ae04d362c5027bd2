/// <summary>
/// The four arrays start as null until set, and nothing here checks that they share a length or a
/// joint order.
/// </summary>
internal sealed class JointFrame
{
    TrackingState[] jointStatuses;
    Point2d[] jointDepthMapPositions;
    JointPosition[] jointGlobalPositions;
    Vector4d[] jointGlobalRotations;

    /// <summary>
    /// Sets/gets the Joint statuses.
    /// </summary>
    public TrackingState[] JointStatuses
    {
        get
        {
            // Returns the stored array itself, so changes made through it alter this frame.
            var retval = this.jointStatuses;
            return retval;
        }

        set
        {
            // Keeps the caller's array rather than a copy, and accepts null.
            this.jointStatuses = value;
        }
    }

    /// <summary>
    /// Sets/gets the Joint depth map positions.
    /// </summary>
    public Point2d[] JointDepthMapPositions
    {
        get
        {
            var retval = this.jointDepthMapPositions;
            return retval;
        }

        set
        {
            this.jointDepthMapPositions = value;
        }
    }

    /// <summary>
    /// Sets/gets the Joint Global Positions
    /// </summary>
    public JointPosition[] JointGlobalPositions
    {
        get
        {
            var retval = this.jointGlobalPositions;
            return retval;
        }

        set
        {
            this.jointGlobalPositions = value;
        }
    }

    /// <summary>
    /// Sets/gets the Joint Global Rotations in quaternions
    /// </summary>
    public Vector4d[] JointGlobalRotations
    {
        get
        {
            var retval = this.jointGlobalRotations;
            return retval;
        }

        set
        {
            this.jointGlobalRotations = value;
        }
    }
}

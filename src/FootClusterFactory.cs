using System;

/// <summary>
/// Fits an ellipsoid to a cloud of foot-sole points by principal component analysis.
/// </summary>
internal static class FootClusterFactory
{
    public struct FootCluster
    {
        /// <summary>
        /// Mean of the points.
        /// </summary>
        public Vector32 Center;

        /// <summary>
        /// Unit axis of the largest spread (the foot's long axis), turned to point towards the
        /// sensor (Z not positive).
        /// </summary>
        public Vector32 Direction;

        /// <summary>
        /// Unit axis of the smallest spread (the normal of the sole patch), turned to point up
        /// (Y not negative).
        /// </summary>
        public Vector32 Tilt;

        /// <summary>
        /// Standard deviation of the points along Direction.
        /// </summary>
        public double MajorSpread;

        /// <summary>
        /// Standard deviation of the points along the axis perpendicular to Direction and Tilt.
        /// </summary>
        public double MinorSpread;

        /// <summary>
        /// Standard deviation of the points along Tilt.
        /// </summary>
        public double NormalSpread;

        /// <summary>
        /// True when the fit failed, as for an empty point set.
        /// </summary>
        public bool IsNaN()
        {
            return double.IsNaN(Center.X) || double.IsNaN(Center.Y) || double.IsNaN(Center.Z)
                || double.IsNaN(Direction.X) || double.IsNaN(Direction.Y) || double.IsNaN(Direction.Z)
                || double.IsNaN(MajorSpread) || double.IsNaN(MinorSpread);
        }
    }

    public static FootCluster Create(Vector32[] points)
    {
        Vector32 center = Vector32.Zero;
        foreach (Vector32 point in points)
        {
            center.Add(point);
        }

        center /= points.Length;

        // Covariance matrix of the points about their mean.
        double[,] covariance = new double[3, 3];
        foreach (Vector32 point in points)
        {
            Vector32 d = point - center;
            covariance[0, 0] += d.X * d.X;
            covariance[0, 1] += d.X * d.Y;
            covariance[0, 2] += d.X * d.Z;
            covariance[1, 1] += d.Y * d.Y;
            covariance[1, 2] += d.Y * d.Z;
            covariance[2, 2] += d.Z * d.Z;
        }

        for (int r = 0; r < 3; r++)
        {
            for (int c = r; c < 3; c++)
            {
                covariance[r, c] /= points.Length;
                covariance[c, r] = covariance[r, c];
            }
        }

        double[,] axes = Diagonalize(covariance);

        // Eigenvalues on the diagonal, eigenvectors in the columns of axes; sort by spread.
        int[] order = { 0, 1, 2 };
        Array.Sort(order, (a, b) => covariance[b, b].CompareTo(covariance[a, a]));

        Vector32 direction = new Vector32(axes[0, order[0]], axes[1, order[0]], axes[2, order[0]]);
        if (direction.Z > 0d)
        {
            direction.Negate();
        }

        Vector32 tilt = new Vector32(axes[0, order[2]], axes[1, order[2]], axes[2, order[2]]);
        if (tilt.Y < 0d)
        {
            tilt.Negate();
        }

        return new FootCluster
        {
            Center = center,
            Direction = direction,
            Tilt = tilt,
            MajorSpread = Math.Sqrt(Math.Max(covariance[order[0], order[0]], 0d)),
            MinorSpread = Math.Sqrt(Math.Max(covariance[order[1], order[1]], 0d)),
            NormalSpread = Math.Sqrt(Math.Max(covariance[order[2], order[2]], 0d)),
        };
    }

    /// <summary>
    /// Cyclic Jacobi rotations: turns the symmetric matrix into its diagonal of eigenvalues in
    /// place and returns the eigenvectors as columns.
    /// </summary>
    private static double[,] Diagonalize(double[,] a)
    {
        double[,] v = { { 1d, 0d, 0d }, { 0d, 1d, 0d }, { 0d, 0d, 1d } };
        for (int sweep = 0; sweep < 50; sweep++)
        {
            double offDiagonal = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
            if (!(offDiagonal > 1e-30))
            {
                break;
            }

            for (int p = 0; p < 2; p++)
            {
                for (int q = p + 1; q < 3; q++)
                {
                    if (a[p, q] == 0d)
                    {
                        continue;
                    }

                    // Rotation angle φ with cot 2φ = theta; t = tan φ is the smaller root.
                    double theta = (a[q, q] - a[p, p]) / (2d * a[p, q]);
                    double t = 1d / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1d));
                    if (theta < 0d)
                    {
                        t = -t;
                    }

                    double c = 1d / Math.Sqrt(t * t + 1d);
                    double s = t * c;

                    // a = Jᵀ a J and v = v J, with J the identity except J[p,p] = J[q,q] = c,
                    // J[p,q] = s, J[q,p] = -s.
                    for (int k = 0; k < 3; k++)
                    {
                        double akp = a[k, p];
                        double akq = a[k, q];
                        a[k, p] = c * akp - s * akq;
                        a[k, q] = s * akp + c * akq;
                    }

                    for (int k = 0; k < 3; k++)
                    {
                        double apk = a[p, k];
                        double aqk = a[q, k];
                        a[p, k] = c * apk - s * aqk;
                        a[q, k] = s * apk + c * aqk;
                    }

                    for (int k = 0; k < 3; k++)
                    {
                        double vkp = v[k, p];
                        double vkq = v[k, q];
                        v[k, p] = c * vkp - s * vkq;
                        v[k, q] = s * vkp + c * vkq;
                    }
                }
            }
        }

        return v;
    }
}

using System.Collections.Generic;
 
internal sealed class PointToleranceComparer : IEqualityComparer<Vector32>
{
    private readonly DoubleTolerance doubleEqualityComparer;
 
    public PointToleranceComparer(double precision = 1e-06)
    {
        this.doubleEqualityComparer = new DoubleTolerance(precision);
    }
 
    public double GetTolerance()
    {
        return this.doubleEqualityComparer.GetTolerance();
    }
 
    public bool Equals(Vector32 x, Vector32 y)
    {
        if (this.doubleEqualityComparer.Equals(x.X, y.X)
            && this.doubleEqualityComparer.Equals(x.Y, y.Y))
        {
            return this.doubleEqualityComparer.Equals(x.Z, y.Z);
        }
 
        return false;
    }
 
    public int GetHashCode(Vector32 obj)
    {
        return this.doubleEqualityComparer.GetHashCode(obj.X)
               ^ this.doubleEqualityComparer.GetHashCode(obj.Y)
               ^ this.doubleEqualityComparer.GetHashCode(obj.Z);
    }
}

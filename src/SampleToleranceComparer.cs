using System.Collections.Generic;
 
internal sealed class SampleToleranceComparer : IEqualityComparer<PlaneEquation>
{
    private readonly DoubleTolerance doubleEqualityComparer;
 
    public SampleToleranceComparer(double precision = 1e-06)
    {
        this.doubleEqualityComparer = new DoubleTolerance(precision);
    }
 
    public double GetTolerance()
    {
        return this.doubleEqualityComparer.GetTolerance();
    }
 
    public bool Equals(PlaneEquation x, PlaneEquation y)
    {
        if (this.doubleEqualityComparer.Equals(x.X, y.X)
            && this.doubleEqualityComparer.Equals(x.Y, y.Y)
            && this.doubleEqualityComparer.Equals(x.Z, y.Z))
        {
            return this.doubleEqualityComparer.Equals(x.W, y.W);
        }
 
        return false;
    }
 
    public int GetHashCode(PlaneEquation obj)
    {
        return this.doubleEqualityComparer.GetHashCode(obj.X)
               ^ this.doubleEqualityComparer.GetHashCode(obj.Y)
               ^ this.doubleEqualityComparer.GetHashCode(obj.Z)
               ^ this.doubleEqualityComparer.GetHashCode(obj.W);
    }
}

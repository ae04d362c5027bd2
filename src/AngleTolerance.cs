/*
 * Exercise source of doubles that passes when the absolute value stays within a tolerance fixed at
 * construction.
 */
using System;

public sealed class AngleTolerance : ExerciseSource<double>
{
    private double tolerance;

    public AngleTolerance(string name, AngleRule rule, double tolerance = 0.08726646259971647) : base(name, rule)
    {
        SetTolerance(tolerance);
    }

    public bool IsWithinTolerance()
    {
        double deviation = Math.Abs(Value);
        // The boundary counts as inside, so a value exactly equal to the tolerance passes.
        return deviation <= GetTolerance();
    }

    public double GetTolerance()
    {
        return tolerance;
    }

    protected void SetTolerance(double value)
    {
        tolerance = value;
    }
}

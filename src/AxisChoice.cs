/// <summary>
/// A, B and C are the same axes as X, Y and Z. StressTransforms leaves Z out of the pair of A (the
/// front view), Y out of B (the view from above) and X out of C (the side view).
/// </summary>
public enum AxisChoice
{
    X,
    Y,
    Z,
    A = X,
    B = Y,
    C = Z
}

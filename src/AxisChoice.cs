/// <summary>
/// A, B and C are the same axes as Z, Y and X.
/// </summary>
public enum AxisChoice
{
    X,
    Y,
    Z,
    A = Z,
    B = Y,
    C = X
}

using System;

/// <summary>
/// The side found for each of the two one-leg squat records: First is the record labelled left,
/// Second the record labelled right.
/// </summary>
[Flags]
public enum SideOutcome
{
    None = 0,
    FirstLeft = 1,
    FirstRight = 2,
    SecondLeft = 4,
    SecondRight = 8
}

/*
 * Holds an integer range with a label produced on demand; the bounds are stored without checking
 * that the lower one is not above the upper.
 */
using System;



internal sealed class ResultBand
{
  private readonly int _LowerBound;
  private readonly int _UpperBound;
  private readonly Func<string> _Label;


  internal ResultBand(int LowerBound, int UpperBound, Func<string> Label)
  {
    _LowerBound = LowerBound;
    _UpperBound = UpperBound;
    _Label = Label;
  }


  public int GetLowerBound()
  {
    return _LowerBound;
  }

  public int GetUpperBound()
  {
    return _UpperBound;
  }

  /// <summary>
  /// The delegate runs on every call; the text is not cached.
  /// </summary>
  public string GetLabel()
  {
    return _Label();
  }
}

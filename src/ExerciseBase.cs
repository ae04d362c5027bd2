using System.Collections.Generic;
using Gallabex.BaseDataTypes;
using Gallabex.PostureAssessment.TrackingPoints;

public abstract class ExerciseBase
{
  private string _Title;
  protected bool stale;

  public string Title
  {
    get
    {
      return _Title;
    }
    private set
    {
      _Title = value;
    }
  }

  public abstract void Load();
  public abstract ExerciseId GetExerciseId();
  public abstract IReadOnlyList<TrackingPointType> GetTrackingPoints();

  public abstract void Process(ExerciseDataCache cache);

  public ExerciseBase(string title)
  {
    Title = title;
    stale = false;
  }

  /// <summary>
  /// In this class, stale is set false only by the constructor and true only here.
  /// </summary>
  public virtual void Reset()
  {
    stale = true;
  }
}

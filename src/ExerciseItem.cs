using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.Lab.Properties;
using Gallabex.GameState;
using Gallabex.BaseDataTypes.Dynamics;
using Gallabex.BaseDataTypes.Kinematics;
using Gallabex.Arms;

/// <summary>
/// Wraps a recorded exercise so that it can be shown and selected in a list,
/// together with a readable description and its regions of interest.
/// </summary>
internal sealed class ExerciseItem : ObservableObject, IResettable
{
  #region Fields
  /// <summary>
  /// The exercise being backed by this item.
  /// </summary>
  private readonly ExerciseRecord _exercise;

  /// <summary>
  /// Indicates whether the item is selected.
  /// </summary>
  private bool _isSelected;

  /// <summary>
  /// The exercise's regions of interest.
  /// </summary>
  private readonly System.Collections.ObjectModel.ObservableCollection<RangeMarker> _regionsOfInterest = new System.Collections.ObjectModel.ObservableCollection<RangeMarker>();
  #endregion

  #region Constructor
  /// <summary>
  /// The record is kept as given; nothing here checks it for null.
  /// </summary>
  public ExerciseItem(ExerciseRecord exercise)
  {
    _exercise = exercise;
  }
  #endregion

  #region Properties
  /// <summary>
  /// Gets a reference to the exercise being backed by this item.
  /// </summary>
  public ExerciseRecord Exercise
  {
    get
    {
      return _exercise;
    }
  }

  /// <summary>
  /// Gets a brief description of the exercise.
  /// </summary>
  public string Description
  {
    // Built on every read, so it changes only when a change event for Description is raised.
    get
    {
      // Example: a name, a mode, three repeats and one other failure give "Name (Mode, attempt
      // text, failed text)".
      string str = EnumHelper.GetEnumDisplayName(_exercise.GetExerciseId(), null);
      List<string> list = new List<string>();
      if (_exercise.GetExerciseMode() != ExerciseMode.Normal)
        list.Add(EnumHelper.GetEnumDisplayName(_exercise.GetExerciseMode(), null));
      if (_exercise.GetRepeatCount() > 1)
        list.Add(string.Format(Gallabex.Lab.Properties.Resources.AttemptPostfixInExerciseName, _exercise.GetRepeatCount()));
      if (_exercise.GetFailureReasons().Count > 0)
      {
        // A lone NoROI failure is not shown as failed once regions of interest exist, since the
        // item then has regions.
        if (_exercise.GetFailureReasons().Count != 1 || !_exercise.GetFailureReasons().Contains(Gallabex.BaseDataTypes.ExerciseFailureReason.NoROI) || RegionsOfInterest.Count <= 0)
          list.Add(Gallabex.Lab.Properties.Resources.FailedPostfixInExerciseName);
      }
      // Without a mode, repeats or failures the bare display name is returned, with no brackets.
      if (list.Count > 0)
        str = str + " (" + string.Join(", ", (IEnumerable<string>) list) + ")";
      return str;
    }
  }

  /// <summary>
  /// Gets the exercise's regions of interest.
  /// </summary>
  public System.Collections.ObjectModel.ObservableCollection<RangeMarker> RegionsOfInterest
  {
    get
    {
      return _regionsOfInterest;
    }
  }

  /// <summary>
  /// Gets and sets a value indicating whether the item is selected.
  /// </summary>
  public bool IsSelected
  {
    get
    {
      return _isSelected;
    }
    set
    {
      SetProperty<bool>(value, ref _isSelected, "IsSelected");
    }
  }
  #endregion

  #region Methods
  /// <summary>
  /// Description has no backing field, so raising its change event is the only way bound views read
  /// it again.
  /// </summary>
  public void Reset()
  {
    OnPropertyChanged("Description");
  }

  public void NotifyExerciseChanged()
  {
    OnPropertyChanged("Description");
  }
  #endregion
}

using Gallabex.BaseDataTypes;
using System;
using System.Windows.Media;

/// <summary>
/// Holds an exercise and the action used to draw it.
/// </summary>
internal sealed class ExerciseOverlay : ExerciseCaption, IExerciseView, IExerciseInfo
{
    /// <summary>
    /// This holds the default ExerciseId until SetExercise is called.
    /// </summary>
    private ExerciseId _exerciseId;
    /// <summary>
    /// This stays null until SetRenderer is called, so callers must check before invoking it.
    /// </summary>
    private Action<PostureReportBuilder, DrawingContext> _drawAction;

    /// <summary>
    /// Gets the exercise id.
    /// </summary>
    public ExerciseId GetSecondExerciseId()
    {
        return _exerciseId;
    }

    /// <summary>
    /// Sets the exercise id.
    /// </summary>
    public void SetExercise(ExerciseId exerciseId)
    {
        _exerciseId = exerciseId;
    }

    /// <summary>
    /// Gets the drawing action.
    /// </summary>
    public Action<PostureReportBuilder, DrawingContext> GetSecondDrawAction()
    {
        return _drawAction;
    }

    /// <summary>
    /// Sets the drawing action.
    /// </summary>
    public void SetRenderer(Action<PostureReportBuilder, DrawingContext> drawAction)
    {
        _drawAction = drawAction;
    }
}

/*
 * Holds the data for one exercise entry: its id, a WPF drawing action taking a
 * PostureReportBuilder and DrawingContext, a weighted-offset style, a description, and caption and
 * sub-caption text. Values are only stored and returned. SetStyle pairs with GetExerciseStyle, and
 * SetLabel with GetDescription.
 */
using System;
using System.Windows.Media;
using Gallabex.BaseDataTypes;

internal class ExerciseCaption : IExerciseInfo
{
    private ExerciseId exerciseId;
    private Action<PostureReportBuilder, DrawingContext> drawAction;
    private WeightedOffset style;
    private string description;

    public string Caption { get; set; }
    public string SubCaption { get; set; }

    public ExerciseId GetExerciseId()
    {
        return exerciseId;
    }

    public void SetExerciseId(ExerciseId value)
    {
        exerciseId = value;
    }

    public Action<PostureReportBuilder, DrawingContext> GetDrawAction()
    {
        return drawAction;
    }

    public void SetDrawAction(Action<PostureReportBuilder, DrawingContext> value)
    {
        drawAction = value;
    }

    public WeightedOffset GetExerciseStyle()
    {
        return style;
    }

    public void SetStyle(WeightedOffset value)
    {
        style = value;
    }

    public string GetDescription()
    {
        return description;
    }

    public void SetLabel(string value)
    {
        description = value;
    }
}

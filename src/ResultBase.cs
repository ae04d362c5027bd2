/// <summary>
/// Base result type whose public Payload field holds an ExerciseDataCache; subclasses add their own
/// fields.
/// </summary>
public class ResultBase
{
    public ExerciseDataCache Payload;
}

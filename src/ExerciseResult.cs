/// <summary>
/// Holds the outcome of an exercise: success, or failure carrying an ExerciseFailureReason. The
/// constructor is private, so callers use the shared Success instance or Failure. Success reports
/// the reason None.
/// </summary>
internal sealed class ExerciseResult
{
    private readonly bool isSuccess;
    private readonly Gallabex.BaseDataTypes.ExerciseFailureReason failureReason;
    private ExerciseResult(bool asSuccess, Gallabex.BaseDataTypes.ExerciseFailureReason failureReason = Gallabex.BaseDataTypes.ExerciseFailureReason.None) { isSuccess = (asSuccess); this.failureReason = (failureReason); }
    public static readonly ExerciseResult Success = new ExerciseResult(true);
    public static ExerciseResult Failure(Gallabex.BaseDataTypes.ExerciseFailureReason failureReason) { return new ExerciseResult(false, failureReason); }
    public bool IsSuccess() { return isSuccess; }
    /// <summary>
    /// Defined as the negation of IsSuccess, so exactly one of the two is true.
    /// </summary>
    public bool IsFailure() { return !IsSuccess(); }
    public Gallabex.BaseDataTypes.ExerciseFailureReason GetFailureReason() { return failureReason; }
}

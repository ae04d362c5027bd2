/// <summary>
/// The default value 0 marks a point that is measured.
/// </summary>
public enum RuleKind
{
    OverrideOnly = 1
}

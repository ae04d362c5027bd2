/// <summary>
/// Pairs a settable value of type T0 with a read-only description string.
/// </summary>
public interface IDescribedValue<T0>
{
    T0 Value { get; set; }
    System.String Description { get; }
}

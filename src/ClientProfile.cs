using Gallabex.BaseDataTypes;

/// <summary>
/// Stores all the person meta-data for a single person.
/// </summary>
internal sealed class ClientProfile
{
    /// <summary>
    /// Gets or sets the number that identifies the person being evaluated.
    /// </summary>
    public string PersonIdentity { get; set; }

    /// <summary>
    /// Gets or sets the gender of the person being evaluated.
    /// </summary>
    public Gender Gender { get; set; }

    /// <summary>
    /// Gets or sets the age of the person being evaluated in years.
    /// </summary>
    public int? Age { get; set; }

    /// <summary>
    /// Gets or sets the weight of the person being evaluated in kilograms.
    /// </summary>
    public double? WeightKg { get; set; }

    /// <summary>
    /// Gets or sets the side that the person being evaluated has designated as their
    /// dominant side.
    /// </summary>
    public DominantSide DominantSide { get; set; }

    /// <summary>
    /// Gets or sets should the person being evaluated have fall problems.
    /// </summary>
    public bool? HasFalls { get; set; }

    /// <summary>
    /// Gets or sets areas of the body where the person being evaluated has discomfort.
    /// </summary>
    public DiscomfortArea[] DiscomfortAreas { get; set; } = new DiscomfortArea[0];

    /// <summary>
    /// Gets or sets the height of the person being evaluated in centimeters as derived from
    /// the three dimensional measurement of his/her position.
    /// </summary>
    public double? EvaluatedHeight { get; set; }
}

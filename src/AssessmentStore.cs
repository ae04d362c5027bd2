/*
 * Holds one string-keyed map of assessment value dictionaries; the property exposes the same
 * mutable instance.
 */
using System.Collections.Generic;

internal sealed class AssessmentStore
{
    private readonly Dictionary<string, Dictionary<string, object>> assessments = new Dictionary<string, Dictionary<string, object>>();

    public Dictionary<string, Dictionary<string, object>> Assessments
    {
        get { return this.assessments; }
    }
}

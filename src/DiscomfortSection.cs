/*
 * Builds a gender-labelled report section that loads one template per discomfort area, using the
 * area's string form as the context; a null list loads none.
 */
using Gallabex.BaseDataTypes;
using System.Collections.Generic;
using System.Linq;

internal sealed class DiscomfortSection(IEnumerable<DiscomfortArea>? discomfortAreas, Gender gender)
    : GraphicElement(ReportStyle.GenderLabel(gender))
{
    private readonly DiscomfortArea[] _discomfortAreas = discomfortAreas?.ToArray() ?? [];

    protected override void ApplyLayout()
    {
        foreach (var area in _discomfortAreas)
        {
            var currentContext = $"{area}";
            LoadTemplate(currentContext);
        }
    }
}

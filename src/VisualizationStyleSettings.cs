/*
 * Holds a primary and a secondary smoothing value and a primary and a secondary color value, each
 * read and replaced through its own getter and setter pair with no checks or conversion.
 */
using Gallabex.BaseDataTypes.Settings;

public sealed class VisualizationStyleSettings
{
    /// <summary>
    /// Until its setter runs, each of the four fields holds its type's default value, and the
    /// matching getter returns that default.
    /// </summary>
    private VisualizationSmoothing _primarySmoothing;

    private VisualizationSmoothing _secondarySmoothing;

    private VisualizationColor _primaryColor;

    private VisualizationColor _secondaryColor;

    public VisualizationSmoothing GetPrimarySmoothing()
    {
        return _primarySmoothing;
    }

    public void SetPrimarySmoothing(VisualizationSmoothing value)
    {
        _primarySmoothing = value;
    }

    public VisualizationSmoothing GetSecondarySmoothing()
    {
        return _secondarySmoothing;
    }

    public void SetSecondarySmoothing(VisualizationSmoothing value)
    {
        _secondarySmoothing = value;
    }

    public VisualizationColor GetPrimaryColor()
    {
        return _primaryColor;
    }

    public void SetPrimaryColor(VisualizationColor value)
    {
        _primaryColor = value;
    }

    public VisualizationColor GetSecondaryColor()
    {
        return _secondaryColor;
    }

    public void SetSecondaryColor(VisualizationColor value)
    {
        _secondaryColor = value;
    }
}

namespace Gallabex.Visualization
{
    /// <summary>
    /// The spatial filter applied to the body's depth mesh: none, or a mean or Gaussian kernel of
    /// 5x5 or 7x7 pixels.
    /// </summary>
    public enum DepthSmoothingMode
    {
        None,
        Mean5x5,
        Mean7x7,
        Gaussian5x5,
        Gaussian7x7,
    }
}

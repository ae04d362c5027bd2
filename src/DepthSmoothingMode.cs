public enum DepthSmoothingMode
{
    None,
    Mean5x5,
    Mean7x7,
    Gaussian5x5,
    Gaussian7x7
}

internal enum LayoutSettings
{
    /// <summary>
    /// Default is 0, the value an unset field of this type holds.
    /// </summary>
    Default
}

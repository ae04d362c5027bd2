/// <summary>
/// Returns a flag read from the shared resource store, cast to bool.
/// </summary>
public static class FeatureGate
{
    public static bool IsFeatureEnabled() { return (bool)ResourceLoader.GetSharedStore().cnx(ResourceLoader.GetManifestStream(), eh.bec(-1443728608), null); }
}

/// <summary>
/// AllAccepted is 0 and therefore the default. AllRejected is the last member.
/// </summary>
public enum RegionLevel
{
    AllAccepted,
    SomeNoise,
    SmallNoise,
    AllRejected
}

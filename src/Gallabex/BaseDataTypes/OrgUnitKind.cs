namespace Gallabex.BaseDataTypes
{
    /// <summary>
    /// Values are implicit, so inserting a member renumbers every later one.
    /// </summary>
    public enum OrgUnitKind
    {
        Academic,
        CareCentre,
        Club,
        Corporate,
        Demo,
        FitnessCenter,
        HealthCenter,
        HealthConsultant,
        HomeService,
        Insurer,
        Master,
        Organisation,
        Retail,
        Telehealth,
        Test,
    }
}

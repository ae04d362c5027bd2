/*
 * Bundles a scan identity with an organization unit code, a date range and an occurrence time, all
 * fixed at construction in readonly fields; person identity and capture time are not stored but
 * read from the scan identity on each call.
 */
using System;
using Gallabex.BaseDataTypes;

public sealed class ScanRecord
{
    private readonly ScanIdentity _scan;
    private readonly OrgUnitCode _organizationCode;
    private readonly ScanDateRange _dateRange;
    private readonly DateTime _occuredAt;

    public ScanRecord(ScanIdentity scan, OrgUnitCode organizationCode, ScanDateRange dateRange, DateTime occuredAt)
    {
        _scan = scan;
        _organizationCode = organizationCode;
        _dateRange = dateRange;
        _occuredAt = occuredAt;
    }

    public ScanIdentity GetScanIdentity()
    {
        return _scan;
    }

    public PersonIdentity GetPersonIdentity()
    {
        return GetScanIdentity().PersonIdentity;
    }

    /// <summary>
    /// Returns a DateTimeOffset, unlike the plain DateTime occurrence time this record also holds.
    /// </summary>
    public DateTimeOffset GetCapturedAt()
    {
        return GetScanIdentity().CapturedAt;
    }

    public OrgUnitCode GetOrgUnitCode()
    {
        return _organizationCode;
    }

    private ScanDateRange GetDateRange()
    {
        return _dateRange;
    }

    private DateTime GetOccuredAt()
    {
        return _occuredAt;
    }
}

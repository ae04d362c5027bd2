/*
 * Pairs a scan's identity with its owning org unit, both fixed by the constructor. With only
 * getters and readonly fields, a descriptor cannot change after it is built, unlike the settable
 * ScanData.
 */
namespace Gallabex.Communication.Shared
{
    using Gallabex.BaseDataTypes;

    internal sealed class ScanDescriptor
    {
        public ScanDescriptor(ScanIdentity scanIdentity, OrgUnitCode ownerOrgUnit)
        {
            this.scanIdentity = scanIdentity;
            this.ownerOrgUnit = ownerOrgUnit;
        }

        public ScanIdentity ScanIdentity
        {
            get
            {
                return this.scanIdentity;
            }
        }

        public OrgUnitCode OwnerOrgUnit
        {
            get
            {
                return this.ownerOrgUnit;
            }
        }

        private readonly ScanIdentity scanIdentity;
        private readonly OrgUnitCode ownerOrgUnit;
    }
}

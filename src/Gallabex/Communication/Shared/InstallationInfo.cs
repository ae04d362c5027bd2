/*
 * Describes one installation as a plain public record: its name, an optional numeric id, and the
 * org unit it sits in, given both as a code and a display name, plus an optional kind. ToString is
 * the only member with logic.
 */
namespace Gallabex.Communication.Shared
{
    using Gallabex.BaseDataTypes;

    public sealed class InstallationInfo
    {
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public OrgUnitCode OrgUnit
        {
            get
            {
                return this.orgUnit;
            }
            set
            {
                this.orgUnit = value;
            }
        }

        public string OrgUnitDisplayName
        {
            get
            {
                return this.orgUnitDisplayName;
            }
            set
            {
                this.orgUnitDisplayName = value;
            }
        }

        public OrgUnitKind? OrgUnitKind
        {
            get
            {
                return this.orgUnitKind;
            }
            set
            {
                this.orgUnitKind = value;
            }
        }

        public long? Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Builds a text form from a format string looked up in the string table by key, filling
        /// its placeholders with Id, Name and OrgUnit in that order. A null Id or Name is formatted
        /// as an empty string.
        /// </summary>
        public override string ToString()
        {
            return string.Format(StringTable.Resolve(1922800315), this.Id, this.Name, this.OrgUnit);
        }

        private string name;
        private OrgUnitCode orgUnit;
        private string orgUnitDisplayName;
        private OrgUnitKind? orgUnitKind;
        private long? id;
    }
}

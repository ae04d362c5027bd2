/*
 * Describes a user by login and display name, the org unit the user belongs to, and two arrays of
 * org units the user can use and can access.
 */
namespace Gallabex.Communication.Shared
{
    public sealed class UserInfo
    {
        public string Login
        {
            get
            {
                return this.login;
            }

            set
            {
                this.login = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }

            set
            {
                this.displayName = value;
            }
        }

        public OrgUnitInfo BelongsToOrgUnit
        {
            get
            {
                return this.belongsToOrgUnit;
            }

            set
            {
                this.belongsToOrgUnit = value;
            }
        }

        /// <summary>
        /// Both arrays start as null rather than empty, so readers must handle null as well as zero
        /// entries. The getters return the stored arrays, so changing an element changes this
        /// object.
        /// </summary>
        public OrgUnitInfo[] UsableOrgUnits
        {
            get
            {
                return this.usableOrgUnits;
            }

            set
            {
                this.usableOrgUnits = value;
            }
        }

        public OrgUnitInfo[] AccessibleOrgUnits
        {
            get
            {
                return this.accessibleOrgUnits;
            }

            set
            {
                this.accessibleOrgUnits = value;
            }
        }

        private string login;
        private string displayName;
        private OrgUnitInfo belongsToOrgUnit;
        private OrgUnitInfo[] usableOrgUnits;
        private OrgUnitInfo[] accessibleOrgUnits;
    }
}

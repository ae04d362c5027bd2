/*
 * Pairs an org unit code with its display name; UserInfo uses it for the unit a user belongs to
 * and for the arrays of units the user can use or access.
 */
namespace Gallabex.Communication.Shared
{
    using Gallabex.BaseDataTypes;

    public sealed class OrgUnitInfo
    {
        public OrgUnitCode Code
        {
            get
            {
                return this.code;
            }

            set
            {
                this.code = value;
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

        private OrgUnitCode code;
        private string displayName;
    }
}

namespace Gallabex.Installation
{
    /// <summary>
    /// The names under which an installation's fields are kept in SecureStorage, each below the
    /// repository's folder name.
    /// </summary>
    internal static class FieldNames
    {
        public const string Id = "Id";
        public const string Name = "Name";
        public const string OrgUnitParentIds = "OrgUnitParentIds";
        public const string OrgUnitDisplayName = "OrgUnitDisplayName";
        public const string OrgUnitKind = "OrgUnitKind";
    }
}

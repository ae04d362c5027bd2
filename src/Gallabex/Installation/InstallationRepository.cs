/*
 * Saves and reads installation details through SecureStorage, taking SecureStorage.Lock around
 * every call so they are serialized with other code that holds the same lock. Fields are saved one
 * by one under keys of the form folder/field.
 */
using System;

using Gallabex.Communication.Shared;

namespace Gallabex.Installation
{
    public sealed class InstallationRepository
    {
        private readonly string storageFolderName;

        public InstallationRepository(string storageFolderName)
        {
            this.storageFolderName = storageFolderName;
        }

        public bool TryGet(out InstallationInfo installationInfo)
        {
            lock (SecureStorage.Lock)
                return SecureStorage.Read(storageFolderName, out installationInfo);
        }

        /// <summary>
        /// Returns null when nothing could be read, otherwise the stored Id.
        /// </summary>
        public long? TryGetId()
        {
            if (!TryGet(out var info))
                return null;

            return info.Id;
        }

        public bool TrySave(InstallationInfo installationInfo)
        {
            lock (SecureStorage.Lock)
            {
                // The && chain stops at the first Store that returns false, so later fields stay
                // unwritten and earlier ones are not rolled back. A null OrgUnit is passed on as
                // null.
                var isSaved =
                    SecureStorage.Store(GetKey(FieldNames.Id), installationInfo.Id) &&
                    SecureStorage.Store(GetKey(FieldNames.Name), installationInfo.Name) &&
                    SecureStorage.Store(GetKey(FieldNames.OrgUnitParentIds), installationInfo.OrgUnit?.ToString()) &&
                    SecureStorage.Store(GetKey(FieldNames.OrgUnitDisplayName), installationInfo.OrgUnitDisplayName) &&
                    SecureStorage.Store(GetKey(FieldNames.OrgUnitKind), (Enum)installationInfo.OrgUnitKind);

                return isSaved;
            }
        }

        public bool TryClear()
        {
            lock (SecureStorage.Lock)
                return SecureStorage.Clear();
        }

        /// <summary>
        /// For a folder named "setup", keys are "setup/" followed by the FieldNames constant.
        /// </summary>
        private string GetKey(string fieldName)
        {
            return $"{storageFolderName}/{fieldName}";
        }
    }
}

/*
 * Carries one setting value held for an org unit: which setting, its value written as a canonical
 * string, whether it can be overridden, whether binary data is attached, and when it was fetched.
 * All members are plain accessors over private fields.
 */
namespace Gallabex.Communication.Shared
{
    using System;
    using Gallabex.BaseDataTypes.Settings;

    public sealed class OrgUnitSettingValue
    {
        public SettingCode Setting
        {
            get
            {
                return this.setting;
            }

            set
            {
                this.setting = value;
            }
        }

        public string ValueAsCanonicalString
        {
            get
            {
                return this.valueAsCanonicalString;
            }

            set
            {
                this.valueAsCanonicalString = value;
            }
        }

        public bool CanBeOverriden
        {
            get
            {
                return this.canBeOverriden;
            }

            set
            {
                this.canBeOverriden = value;
            }
        }

        public bool HasBinaryData
        {
            get
            {
                return this.hasBinaryData;
            }

            set
            {
                this.hasBinaryData = value;
            }
        }

        /// <summary>
        /// Holds whatever the setter stores; the name marks it as UTC, but the setter does not
        /// check or convert DateTime.Kind. Until it is set it reads DateTime.MinValue.
        /// </summary>
        public DateTime RetrievedAtUtc
        {
            get
            {
                return this.retrievedAtUtc;
            }

            set
            {
                this.retrievedAtUtc = value;
            }
        }

        private SettingCode setting;
        private string valueAsCanonicalString;
        private bool canBeOverriden;
        private bool hasBinaryData;
        private DateTime retrievedAtUtc;
    }
}

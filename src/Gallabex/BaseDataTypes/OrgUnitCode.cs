namespace Gallabex.BaseDataTypes {
    using System;
    using System.ComponentModel;
    using System.Diagnostics.Contracts;
    using System.Text.RegularExpressions;
    
    
    /// <summary>
    /// Represents an organization unit code.
    /// </summary>
    [TypeConverter(typeof(OrgUnitCodeConverter))]
    public sealed class OrgUnitCode : System.IEquatable<OrgUnitCode>, System.IEquatable<string> {
        
        public const int MIN_LENGTH = 3;

        public const int MAX_LENGTH = 63;

        /// <summary>
        /// First and last characters must be lowercase letters or digits, with 1 to 61 characters
        /// between them, so a match is 3 to 63 long. A hyphen may not be followed by another
        /// hyphen. The literal "$root" is the only other accepted value. There is no IgnoreCase
        /// option, so "ABC" fails validation even though equality ignores case.
        /// </summary>
        public const string VALIDATION_REGEX = @"^[a-z0-9](?:[a-z0-9]|(\-(?!\-))){1,61}[a-z0-9]$|^\$root$";

        private readonly string value;
        
        /// <summary>
        /// Initializes an OrgUnitCode.
        /// </summary>
        /// <param name="value">The string containing the value of the OrgUnitCode to be initialized.</param>
        public OrgUnitCode(string value) {
            // The constructor does not validate. Unknown and AnonymizedBin start with '$' and so
            // do not pass IsValid.
            this.value = value;
        }
        
        /// <summary>
        /// The Regex used for validation.
        /// </summary>
        public static readonly Regex ValidationRegex = new Regex(OrgUnitCode.VALIDATION_REGEX, RegexOptions.Compiled | RegexOptions.CultureInvariant);
        
        /// <summary>
        /// Special code that means the unit is unknown.
        /// </summary>
        public static readonly OrgUnitCode Unknown = new OrgUnitCode("$unknown");
        
        /// <summary>
        /// Special code for anonymized data.
        /// </summary>
        public static readonly OrgUnitCode AnonymizedBin = new OrgUnitCode("$anonymized");

        [Pure]
        public static bool IsValid(string value) {
            if (string.IsNullOrWhiteSpace(value)) 
                return false;
            if (value.Length < MIN_LENGTH) 
                return false;
            if (value.Length > MAX_LENGTH) 
                return false;
            if (!ValidationRegex.IsMatch(value)) 
                return false;
            return true;
        }

        /// <summary>
        /// True if this instance is equal to OrgUnitCode.Unknown. Otherwise, false.
        /// </summary>
        public bool IsUnknown {
            get {
                // This comparison ignores case, so "$UNKNOWN" also counts as unknown.
                return this == Unknown;
            }
        }

        /// <summary>
        /// Determines whether the specified OrgUnitCode is equal to the current instance.
        /// </summary>
        /// <param name="other">Other OrgUnitCode</param>
        public bool Equals(OrgUnitCode other) {
            if ((object)other == null) 
                return false;
            return string.Equals(value, other.value, StringComparison.InvariantCultureIgnoreCase);
        }
        
        /// <summary>
        /// Determines whether the specified string is equal to the current instance.
        /// </summary>
        /// <param name="other">Other string</param>
        public bool Equals(string other) {
            // A null or blank string never equals a code, even one holding a null value.
            if (string.IsNullOrWhiteSpace(other)) 
                return false;
            return string.Equals(this.value, other, StringComparison.InvariantCultureIgnoreCase);
        }
        
        /// <summary>
        /// Determines whether the specified Object is equal to the current instance.
        /// </summary>
        /// <param name="obj">Other Object</param>
        public override bool Equals(object obj) {
            // A string argument is compared against the code value rather than rejected as a
            // different type.
            if (obj is string)
                return Equals((string)obj);
            return Equals(obj as OrgUnitCode);
        }
        
        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        public override int GetHashCode() {
            // Upper-casing keeps the hash consistent with the case-insensitive Equals, so "abc"
            // and "ABC" hash alike.
            return value.ToUpperInvariant().GetHashCode();
        }
        
        /// <summary>
        /// Returns the code value of this instance.
        /// </summary>
        public override string ToString() {
            return value;
        }
        
        public static explicit operator OrgUnitCode(string value) {
            // A blank string converts to null rather than to a code instance.
            if (string.IsNullOrWhiteSpace(value))
                return null;
            string str = value;
            OrgUnitCode result = new OrgUnitCode(str);
            return result;
        }
        
        public static implicit operator string(OrgUnitCode orgUnitCode) {
            // The != here is the overloaded operator, which checks for a null reference before
            // calling Equals.
            return orgUnitCode != (OrgUnitCode)null ? orgUnitCode.ToString() : null;
        }
        
        public static bool operator ==(OrgUnitCode left, OrgUnitCode right) {
            if ((object)left == null) 
                return (object)right == null;
            return left.Equals(right);
        }
        
        public static bool operator !=(OrgUnitCode left, OrgUnitCode right) {
            return !(left == right);
        }
        
        public static bool operator ==(OrgUnitCode left, string right) {
            // A null code equals only a null string.
            if ((object)left == null) 
                return right == null;
            return left.Equals(right);
        }
        
        public static bool operator !=(OrgUnitCode left, string right) {
            return !(left == right);
        }
    }
}

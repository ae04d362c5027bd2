/*
 * Wraps a trimmed person-id string and sorts it into one of several forms: local file name, testee
 * id hash, local PID with org unit code, e-mail or global PID. Static factories build instances
 * from each source form and return null on empty or invalid input. IsValid and ValidationRegex
 * check a raw string against the allowed symbols and a length of 5 to 128. Kind tests the forms in
 * a fixed order, and FormatForTitle switches on it to build a display string that can be masked.
 * Equality, hashing and the operators all ignore letter case, both between instances and against
 * plain strings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Gallabex.BaseDataTypes
{
    /// <summary>
    /// This type aims to represent both of these type of person ids:
    ///   Global PID (= PID): A unique name/number combination, or an e-mail address.
    ///   Local PID (= SID): The combined id is the PID and the organizational unit (OU) code, for example a school code, district code etc.
    /// And the following types of derived unique ids:
    ///   Short testee ID hash: PIN:2C95400d, i.e. prefix PIN and the first 8 characters of the testee id hash
    ///   Testee id hash
    ///   Local file name: for local/non-networked studies
    /// </summary>
    [TypeConverter(typeof(PersonIdentityConverter))]
    public sealed class PersonIdentity : IEquatable<PersonIdentity>, IEquatable<string>
    {
        public const int MIN_LENGTH = 5;
        public const int MAX_LENGTH = 128;
        public const string VALID_SYMBOLS = @"0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz@,.!?-_~'$";
        public const string VALIDATION_REGEX = @"^[0-9A-Za-z\@\,\.\!\?\-_\~\'\$]{5,128}$"; // No spaces
        /// <summary>
        /// Compiled once and shared; it enforces the same 5 to 128 length as the constants, so
        /// IsValid's length checks only reject early.
        /// </summary>
        public static readonly Regex ValidationRegex = new Regex(VALIDATION_REGEX, RegexOptions.CultureInvariant | RegexOptions.Compiled);
        public static readonly PersonIdentity Unknown = new PersonIdentity(StringTable.Resolve(1922805348));

        private readonly string value;
        public PersonIdentity(string value)
        {
            // Trim is called directly, so a null argument throws; the factories and the explicit
            // conversion screen out null or blank input before reaching here.
            this.value = value.Trim();
        }

        public const int SHORT_TESTEE_ID_HASH_LENGTH = 8;
        public const string SHORT_TESTEE_ID_HASH_PREFIX = "PIN:";
        public const string ANONYMIZED_PREFIX = "anon--";
        public const int ANONYMIZED_HASH_LENGTH = 10;

        [Pure]
        public static bool IsValidTesteeIdHash(string testeeIdHash)
        {
            if (string.IsNullOrWhiteSpace(testeeIdHash)) return false;
            // A testee id hash must be exactly 32 characters that Base32Converter decodes into
            // exactly 20 bytes; undecodable text or another byte count is rejected.
            if (testeeIdHash.Length != 32) return false;
            byte[] bytes;
            if (!Base32Converter.TryDecode(testeeIdHash, out bytes)) return false;
            return bytes != null && bytes.Length == 20;
        }

        [Pure]
        public static PersonIdentity FromTesteeIdHash(string testeeIdHash)
        {
            if (!IsValidTesteeIdHash(testeeIdHash)) return null;
            return new PersonIdentity(testeeIdHash);
        }
        
        [Pure]
        public static PersonIdentity FromEMailOrGlobalPid(string emailOrGlobalPid)
        {
            if (string.IsNullOrWhiteSpace(emailOrGlobalPid)) return null;
            return new PersonIdentity(emailOrGlobalPid);
        }

        [Pure]
        public static PersonIdentity FromLocalPidAndOrgUnitCode(string localPid, OrgUnitCode orgUnitCode)
        {
            if (orgUnitCode == null || string.IsNullOrWhiteSpace(localPid)) return null;
            // Builds "<" + local PID + "@" + code, e.g. "<1234@" followed by the code text;
            // TryDecomposeToLocalPidAndOrgUnitCode reverses this, and no symbol or length check is
            // applied.
            return new PersonIdentity(@"<" + localPid + @"@" + orgUnitCode.ToString());
        }

        [Pure]
        public static PersonIdentity FromLocalFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return null;
            // Forces the name into the valid shape: "ab c" is padded to "ab c-", and its space
            // becomes "_", giving "ab_c-"; any other character outside VALID_SYMBOLS becomes '~'.
            if (fileName.Length > MAX_LENGTH) fileName = fileName.Substring(0, MAX_LENGTH);
            if (fileName.Length < MIN_LENGTH) fileName = fileName.PadRight(MIN_LENGTH, '-');
            fileName = fileName.Replace(' ', '_'); // Spaces to underscore
            StringBuilder result = new StringBuilder();
            foreach (char ch in fileName)
            {
                result.Append(VALID_SYMBOLS.IndexOf(ch) < 0 ? '~' : ch); // If not valid symbol, then replace by '~'
            }
            return new PersonIdentity(result.ToString());
        }

        [Pure]
        public static bool TryDecomposeToLocalPidAndOrgUnitCode(string id, out string localPid, out OrgUnitCode orgUnitCode)
        {
            localPid = null;
            orgUnitCode = null;
            if (string.IsNullOrWhiteSpace(id)) return false;
            if (!id.StartsWith("<")) return false;
            // The last '@' is used, so the local PID may itself contain '@' and only the text
            // after it must be a valid OrgUnitCode.
            int atPos = id.LastIndexOf('@');
            if (atPos < 1) return false;
            var left = id.Substring(atPos + 1);
            if (!OrgUnitCode.IsValid(left)) return false;
            orgUnitCode = new OrgUnitCode(left);
            // Skips the leading '<': for "<1234@X" atPos is 5, so Substring(1, 4) gives "1234"; a
            // blank PID still returns false, but orgUnitCode stays set.
            localPid = id.Substring(1, atPos - 1).Trim();
            return !string.IsNullOrWhiteSpace(localPid);
        }

        [Pure]
        public static bool IsValid(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            // Length is measured after trimming, matching what the constructor stores.
            value = value.Trim();
            if (value.Length > MAX_LENGTH) return false;
            if (value.Length < MIN_LENGTH) return false;
            if (!ValidationRegex.IsMatch(value)) return false;
            return true;
        }

        public PersonIdentityKind Kind
        {
            get
            {
                // Order matters: the file-name test comes first and ignores the '-' padding added
                // by FromLocalFileName, then the fixed hash shape, then the "<" local form, and
                // e-mail before the catch-all global PID.
                if (value.TrimEnd('-').EndsWith(".vfk", StringComparison.InvariantCultureIgnoreCase)) return PersonIdentityKind.LocalFileName;
                if (PersonIdentity.IsValidTesteeIdHash(this.value)) return PersonIdentityKind.TesteeIdHash;
                string localPid;
                OrgUnitCode orgUnitCode;
                if (TryDecomposeToLocalPidAndOrgUnitCode(this.value, out localPid, out orgUnitCode)) return PersonIdentityKind.LocalPID;
                if (EmailAddressHelper.IsValidEmail(value)) return PersonIdentityKind.EMail;
                return PersonIdentityKind.GlobalPID;
            }
        }

        public void DecomposeToLocalPidAndOrgUnitCode(out string localPid, out OrgUnitCode orgUnitCode)
        {
            // Throws InvalidOperationException when the value is not in the "<pid@code" form, so
            // callers should check Kind first.
            if (!TryDecomposeToLocalPidAndOrgUnitCode(this.value, out localPid, out orgUnitCode)) throw new InvalidOperationException();
        }

        public bool Equals(PersonIdentity other)
        {
            if ((object)other == null) return false;
            return string.Equals(this.value, other.value, StringComparison.InvariantCultureIgnoreCase);
        }

        public bool Equals(string other)
        {
            // A blank string never matches; the argument is compared as given, without trimming,
            // but ignoring case.
            if (string.IsNullOrWhiteSpace(other)) return false;
            return string.Equals(this.value, other, StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            // Strings are routed to the string overload, so Equals(object) can return true for a
            // plain string.
            if (obj is string) return Equals((string)obj);
            return Equals(obj as PersonIdentity);
        }

        public override int GetHashCode()
        {
            return this.value
                .ToUpperInvariant() // Value will be compared case insensitively, so the hash must not depend on case.
                .GetHashCode();
        }

        public override string ToString()
        {
            return this.value;
        }

        public static explicit operator PersonIdentity(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            return new PersonIdentity(value);
        }

        public static implicit operator string(PersonIdentity personId)
        {
            // Null converts to null instead of throwing.
            if ((object)personId == null) return null;
            return personId.ToString();
        }

        public static bool operator ==(PersonIdentity left, PersonIdentity right)
        {
            // The object casts avoid recursing into this operator; two nulls are equal, a null and
            // a non-null are not.
            if ((object)left == null) return ((object)right == null);
            return left.Equals(right);
        }

        public static bool operator !=(PersonIdentity left, PersonIdentity right)
        {
            return !(left == right);
        }

        public static bool operator ==(PersonIdentity left, string right)
        {
            // A null identity equals only a null string; a blank string against a non-null
            // identity is false.
            if ((object)left == null) return (right == null);
            return left.Equals(right);
        }

        public static bool operator !=(PersonIdentity left, string right)
        {
            return !(left == right);
        }

        [Pure]
        public string FormatForTitle(bool obfuscate = false)
        {
            switch (Kind)
            {
                case PersonIdentityKind.TesteeIdHash:
                    return FormatTesteeIdHashForTitle();
                case PersonIdentityKind.EMail:
                    // Masking is applied only when the flag is set; the file-name and hash cases
                    // are never masked.
                    return obfuscate ? TextUtils.MaskEmail(value) : value;
                case PersonIdentityKind.GlobalPID:
                    return obfuscate ? TextUtils.MaskIdentifier(value) : value;
                case PersonIdentityKind.LocalPID:
                    string id;
                    OrgUnitCode ou;
                    this.DecomposeToLocalPidAndOrgUnitCode(out id, out ou);
                    // Shows only the local PID, dropping the org unit code.
                    return obfuscate ? TextUtils.MaskIdentifier(id) : id;
                case PersonIdentityKind.LocalFileName:
                    // Strips the '-' padding and the extension, so "exam.vfk" shows as "exam".
                    return Path.GetFileNameWithoutExtension(value.TrimEnd('-'));
                default:
                    return value;
            }
        }

        private string FormatTesteeIdHashForTitle()
        {
            // Gives "PIN:" plus the first 8 characters, 12 characters in all; null only if the
            // value is shorter than 8.
            if ((value != null) && (value.Length >= SHORT_TESTEE_ID_HASH_LENGTH)) return SHORT_TESTEE_ID_HASH_PREFIX + this.value.Substring(0, SHORT_TESTEE_ID_HASH_LENGTH);
            return null;
        }

        public static bool IsShortFormattedTesteeIdHash(string str)
        {
            // The prefix is matched ignoring case, and the total length must be exactly 4 + 8 =
            // 12.
            if ((str != null) && str.StartsWith(PersonIdentity.SHORT_TESTEE_ID_HASH_PREFIX, StringComparison.InvariantCultureIgnoreCase)) return str.Length == PersonIdentity.SHORT_TESTEE_ID_HASH_PREFIX.Length + PersonIdentity.SHORT_TESTEE_ID_HASH_LENGTH;
            return false;
        }

        /// <summary>
        /// Hides the id behind a hash.
        /// Supposed to be used for trend graphs, which need to be identified by e.g. the involved testees, but without showing the identity of people carrying out the study.
        /// </summary>
        [Pure]
        public PersonIdentity Anonymize()
        {
            // The SHA-256 of the value is Base32-encoded and only its first 10 characters are
            // kept, so equal ids always give the same anonymized id.
            string anonymized = Base32Converter.Encode(CryptoUtils.ComputeSha256(value));
            anonymized = ANONYMIZED_PREFIX + anonymized.Substring(0, ANONYMIZED_HASH_LENGTH);
            // The result is "anon--" plus 10 characters, 16 in all, wrapped as an e-mail or global
            // PID.
            return FromEMailOrGlobalPid(anonymized);
        }
    }
}

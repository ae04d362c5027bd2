/*
 * Identifies a scan by pairing a person identity with a capture time cut to whole seconds, with
 * value equality and a text form that TryParse reads back. ToString with "p" writes the identity,
 * a '|' separator and the time in the invariant "yyyyMMddHHmmsszzz" layout. TryParse splits on
 * that separator and rebuilds the object through the same constructor. Cutting the time in the
 * constructor keeps a parsed copy equal to the one that was formatted.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Gallabex.BaseDataTypes
{
    [TypeConverter(typeof(ScanIdentityConverter))]
    public sealed class ScanIdentity : IEquatable<ScanIdentity>, IFormattable
    {
        private const char PARSEABLE_SEPARATOR = '|';

        private const string CAPTURED_AT_PARSEABLE_FORMAT = "yyyyMMddHHmmsszzz";

        private readonly PersonIdentity personIdentity;

        private readonly DateTimeOffset capturedAt;

        public ScanIdentity(PersonIdentity personIdentity, DateTimeOffset capturedAt)
        {
            this.personIdentity = personIdentity;
            // make sure that capturedAt has seconds resolution, i.e. time is rounded down
            // to the last full second
            this.capturedAt = capturedAt.AddTicks(-(capturedAt.Ticks % TimeSpan.TicksPerSecond));
        }

        public PersonIdentity PersonIdentity => this.personIdentity;

        public DateTimeOffset CapturedAt => this.capturedAt;

        public override string ToString()
        {
            return this.ToStringGeneral();
        }

        public string ToString(string format)
        {
            // Only "p", in any letter case, selects the parseable form; null or any other format
            // falls back to the general form.
            if (string.Compare(format, "p", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // parseable
                return this.ToStringParseable();
            }
            return this.ToStringGeneral();
        }

        string IFormattable.ToString(string format, IFormatProvider formatProvider)
        {
            // The provider is ignored; the general form still formats the time with the current
            // culture through string.Format.
            return this.ToString(format);
        }

        public static bool TryParse(string s, out ScanIdentity value)
        {
            value = null;
            if (String.IsNullOrEmpty(s))
            {
                return false;
            }

            string[] parts = s.Split(new[] { PARSEABLE_SEPARATOR });
            // An identity text that itself contains '|' splits into more than two parts and is
            // rejected.
            if (parts.Length != 2)
            {
                return false;
            }

            PersonIdentity personIdentity;
            try
            {
                personIdentity = new PersonIdentity(parts[0]);
            }
            catch (ArgumentException)
            {
                return false;
            }

            DateTimeOffset capturedAt;
            if (!DateTimeOffset.TryParseExact(parts[1], CAPTURED_AT_PARSEABLE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out capturedAt))
            {
                return false;
            }

            value = new ScanIdentity(personIdentity, capturedAt);
            return true;
        }

        private string ToStringGeneral()
        {
            return string.Format("{0} {1}", this.PersonIdentity, this.CapturedAt);
        }

        private string ToStringParseable()
        {
            return (string)this.PersonIdentity + PARSEABLE_SEPARATOR + this.CapturedAt.ToString(CAPTURED_AT_PARSEABLE_FORMAT, CultureInfo.InvariantCulture);
        }

        public override int GetHashCode()
        {
            // DateTimeOffset compares and hashes by its UTC instant, so equal instants with
            // different offsets count as equal here and share a hash.
            return this.personIdentity.GetHashCode() ^ this.capturedAt.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ScanIdentity);
        }

        public bool Equals(ScanIdentity other)
        {
            if ((object)other == null)
            {
                return false;
            }
            if (this.personIdentity == other.personIdentity)
            {
                return this.capturedAt == other.capturedAt;
            }
            return false;
        }

        public static bool operator ==(ScanIdentity left, ScanIdentity right)
        {
            if ((object)left == null)
            {
                // Two null references are equal; a null left with a non-null right is not.
                return (object)right == null;
            }
            return left.Equals(right);
        }

        public static bool operator !=(ScanIdentity left, ScanIdentity right)
        {
            return !(left == right);
        }
    }
}

/*
 * Rules that check, parse and format setting values kept as text, each nested class handling one
 * kind of value. Callers use Validate on the text, which returns false with a localized message on
 * failure and true with a null message on success. ParseValue turns accepted text into a typed
 * object, and FormatValue turns such an object back into text. Every Validate accepts null or
 * empty text. The Boolean, integer and enum rules parse empty text to null, while the string-based
 * rules return the text unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Properties = Gallabex.BaseDataTypes.Properties;

/// <summary>
/// Base contract shared by every rule. ParseValue may throw on text that Validate would reject, so
/// callers should validate first.
/// </summary>
public abstract class SettingRule
{
    /// <summary>
    /// Turns a typed value into its text form. Implementations here return null for a null input.
    /// </summary>
    public abstract string FormatValue(object rawValue);

    /// <summary>
    /// Inverse of FormatValue for text that passed Validate.
    /// </summary>
    public abstract object ParseValue(string stringValue);

    /// <summary>
    /// On failure, message holds a localized explanation. On success it is null.
    /// </summary>
    public abstract bool Validate(string stringValue, out string message);

    #region Nested Types

    /// <summary>
    /// The length check inherited from StringLengthRule runs first, then the address check. This
    /// class declares no constructor, so its base is built with no length limits.
    /// </summary>
    public sealed class EmailRule : StringLengthRule
    {
        #region Methods

        public override bool Validate(string value, out string message)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // When the length check fails, the base message is passed through unchanged.
                if (!base.Validate(value, out message))
                {
                    return false;
                }
                bool validEmail = EmailAddressHelper.IsValidEmail(value);
                message = validEmail ? null : Properties.Resources.InvalidEmailAddress;
                return validEmail;
            }
            message = null;
            return true;
        }

        #endregion
    }

    public sealed class ImageFormatRule : SettingRule
    {
        #region Constants

        /// <summary>
        /// Suffixes that Validate matches without regard to case. The same list is joined into the
        /// rejection message.
        /// </summary>
        public static readonly IReadOnlyList<string> SupportedExtensions = new List<string>
        {
            StringTable.Resolve(1922795213),
            StringTable.Resolve(1922795202),
            StringTable.Resolve(1922795831),
            StringTable.Resolve(1922795819),
        }.AsReadOnly();

        #endregion

        #region Methods

        /// <summary>
        /// Returns null for null or empty names. Each recognised extension maps to a type, with two
        /// extensions sharing one type, and any other extension, or none, gets the final fallback
        /// value.
        /// </summary>
        public string GetMimeType(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }
            // Path.GetExtension keeps the leading dot and yields an empty string when there is no
            // extension. Lowercasing makes the comparisons below case-insensitive.
            string str = Path.GetExtension(filename).ToLowerInvariant();
            if (str == StringTable.Resolve(1922795213))
            {
                return StringTable.Resolve(1922795797);
            }
            if (str == StringTable.Resolve(1922795808))
            {
                return StringTable.Resolve(1922795781);
            }
            if (str == StringTable.Resolve(1922795819))
            {
                return StringTable.Resolve(1922795893);
            }
            if (str == StringTable.Resolve(1922795202) || str == StringTable.Resolve(1922795831))
            {
                return StringTable.Resolve(1922795877);
            }
            return StringTable.Resolve(1922795860);
        }

        public override string FormatValue(object rawValue) => rawValue as string;

        public override object ParseValue(string stringValue) => stringValue;

        public override bool Validate(string value, out string message)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Tests the end of the whole value, so a full path passes as well as a bare file
                // name.
                bool flag = SupportedExtensions.Any(delegate(string f) {
                    return value.EndsWith(f, StringComparison.InvariantCultureIgnoreCase);
                });
                if (!flag)
                {
                    // The message includes the rejected value and the supported suffixes joined by
                    // a separator.
                    message = string.Format(Properties.Resources.NotSupportedImageFormat, value, string.Join(StringTable.Resolve(1922802925), SupportedExtensions));
                    return false;
                }
            }
            message = null;
            return true;
        }

        #endregion
    }

    public sealed class BooleanRule : SettingRule
    {
        #region Methods

        /// <summary>
        /// Convert.ToBoolean accepts a bool, and also numbers or "true"/"false" strings, before the
        /// shared text formatter is applied.
        /// </summary>
        public override string FormatValue(object rawValue) => rawValue != null ? TextUtils.FormatValue(Convert.ToBoolean(rawValue)) : null;


        /// <summary>
        /// bool.Parse accepts only "true" or "false", ignoring case and surrounding whitespace. Any
        /// other non-empty text throws.
        /// </summary>
        public override object ParseValue(string stringValue) => !string.IsNullOrEmpty(stringValue) ? (object)bool.Parse(stringValue) : null;


        public override bool Validate(string stringValue, out string message)
        {
            if (!string.IsNullOrEmpty(stringValue))
            {
                bool flag;
                // bool.TryParse accepts exactly what bool.Parse accepts, so text that passes here
                // always parses in ParseValue.
                bool success = bool.TryParse(stringValue, out flag);
                message = success ? null : string.Format(Properties.Resources.UnknownSettingValue, stringValue);
                return success;
            }
            message = null;
            return true;
        }

        #endregion
    }

    public sealed class IntegerRangeRule : SettingRule
    {
        #region Constructors

        /// <summary>
        /// Either bound may be left null to mean no limit on that side. Both bounds are inclusive.
        /// </summary>
        public IntegerRangeRule(int? min = null, int? max = null)
        {
            this.Min = min;
            this.Max = max;
        }

        #endregion

        #region Properties

        public int? Min { get; private set; }
        public int? Max { get; private set; }

        #endregion

        #region Methods

        public override string FormatValue(object rawValue) => rawValue != null ? TextUtils.FormatValue(Convert.ToInt32(rawValue)) : null;

        /// <summary>
        /// NumberStyles.Integer allows surrounding whitespace and a leading sign, but not group
        /// separators. For example, "-5" parses while "1,000" throws.
        /// </summary>
        public override object ParseValue(string stringValue) => !string.IsNullOrEmpty(stringValue) ? (int?)int.Parse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture) : null;

        public override bool Validate(string value, out string message)
        {
            int num;
            if (!string.IsNullOrEmpty(value))
            {
                // This uses the same style and culture as ParseValue. Text outside the int range
                // also fails here and gets the not-an-integer message.
                if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out num))
                {
                    message = Properties.Resources.NotAnIntegerNumber;
                    return false;
                }
                // The minimum is inclusive. With Min = 1, "0" fails and "1" passes.
                int? min = this.Min;
                if ((min != null) && (num < min.Value))
                {
                    message = string.Format(Properties.Resources.NumberLessThanMin, min.Value);
                    return false;
                }
                // The same local is reused to hold Max. The maximum is also inclusive.
                min = this.Max;
                if (((min != null) && (num > min.Value)) && (min != null))
                {
                    message = string.Format(Properties.Resources.NumberGreaterThanMax, min.Value);
                    return false;
                }
            }
            message = null;
            return true;
        }

        #endregion
    }

    /// <summary>
    /// Not sealed so that EmailRule can extend it. Length counts UTF-16 characters, and both limits
    /// are inclusive.
    /// </summary>
    public class StringLengthRule : SettingRule
    {
        #region Fields

        private readonly int? minLength;
        private readonly int? maxLength;

        #endregion

        #region Constructors

        public StringLengthRule(int? minLength = null, int? maxLength = null)
        {
            this.minLength = minLength;
            this.maxLength = maxLength;
        }

        #endregion

        #region Methods

        public int? GetMinLength() => this.minLength;

        public int? GetMaxLength() => this.maxLength;

        public override string FormatValue(object rawValue) => rawValue as string;

        public override object ParseValue(string stringValue) => stringValue;

        public override bool Validate(string value, out string message)
        {
            if (!string.IsNullOrEmpty(value))
            {
                int? minLength = this.GetMinLength();
                if ((minLength != null) && (value.Length < minLength.Value))
                {
                    // The message arguments are the limit first, then the actual length. For
                    // example, with a minimum of 3, "ab" reports 3 and 2.
                    message = string.Format(Properties.Resources.TooShortString, minLength.Value, value.Length);
                    return false;
                }
                // The local is reused for the maximum length, which is checked only after the
                // minimum passes.
                minLength = this.GetMaxLength();
                if (((minLength != null) && (value.Length > minLength.Value)) && (minLength != null))
                {
                    message = string.Format(Properties.Resources.TooLongString, minLength.Value, value.Length);
                    return false;
                }
            }
            message = null;
            return true;
        }

        #endregion
    }

    /// <summary>
    /// Limits both the total character count and the number of lines. Either limit may be null,
    /// which skips that check.
    /// </summary>
    public sealed class MultilineTextRule : SettingRule
    {
        #region Fields

        private readonly int? maxLength;
        private readonly int? maxLineCount;

        #endregion

        #region Constructors

        public MultilineTextRule(int? maxLength = null, int? maxLineCount = null)
        {
            this.maxLength = maxLength;
            this.maxLineCount = maxLineCount;
        }

        #endregion

        #region Methods

        public int? GetMaxLength() => this.maxLength;

        public int? GetMaxLineCount() => this.maxLineCount;

        public override string FormatValue(object rawValue) => rawValue as string;

        public override object ParseValue(string stringValue) => stringValue;

        public override bool Validate(string value, out string message)
        {
            if (!string.IsNullOrEmpty(value))
            {
                int? limit = this.GetMaxLength();
                // The length is measured on the raw text, before the line handling below, so line
                // separators count toward the limit.
                if ((limit != null) && (value.Length > limit.Value))
                {
                    message = string.Format(Properties.Resources.TooLongString, limit.Value, value.Length);
                    return false;
                }
                limit = this.GetMaxLineCount();
                if (limit != null)
                {
                    // One substring is replaced before the text is split on '\n', so the pieces
                    // depend on that replacement.
                    string[] textLines = value.Replace(StringTable.Resolve(1922795957), StringTable.Resolve(1922795948)).Split(new char[] { '\n' });
                    // Pieces are counted after splitting on '\n'. If the last piece is empty, the
                    // count is one less than the number of pieces; otherwise it is the number of
                    // pieces. So 2 pieces ending in a non-empty one count as 2, and 3 pieces ending
                    // in an empty one also count as 2.
                    int lineCount = string.IsNullOrEmpty(textLines.Last()) ? (textLines.Length - 1) : textLines.Length;
                    // The line limit is inclusive. With a limit of 2, "a\nb\n" counts as 2 and
                    // passes.
                    if (lineCount > limit.Value)
                    {
                        message = string.Format(Properties.Resources.TooManyLinesInText, limit.Value, lineCount);
                        return false;
                    }
                }
            }
            message = null;
            return true;
        }

        #endregion
    }

    /// <summary>
    /// Binds setting text to the member names of the enum type given at construction.
    /// </summary>
    public sealed class EnumRule : SettingRule
    {
        #region Fields

        private readonly Type enumType;

        #endregion

        #region Constructors

        public EnumRule(Type enumType)
        {
            this.enumType = enumType;
        }

        #endregion

        #region Methods

        public Type GetEnumType() => this.enumType;

        /// <summary>
        /// Enum ToString yields the member name, so formatted values round-trip through ParseValue.
        /// </summary>
        public override string FormatValue(object rawValue) => rawValue?.ToString();

        /// <summary>
        /// Parsing ignores case. Validate accepts only member names, so text that Enum.Parse might
        /// also take, such as numbers, is rejected there first.
        /// </summary>
        public override object ParseValue(string stringValue) => !string.IsNullOrEmpty(stringValue) ? Enum.Parse(this.GetEnumType(), stringValue, true) : null;

        public override bool Validate(string stringValue, out string message)
        {
            if (!string.IsNullOrEmpty(stringValue))
            {
                // Names are compared ignoring case, matching the ignoreCase flag used in
                // ParseValue.
                bool flag = Enum.GetNames(this.GetEnumType()).Contains<string>(stringValue, StringComparer.InvariantCultureIgnoreCase);
                message = flag ? null : string.Format(Properties.Resources.UnknownSettingValue, stringValue);
                return flag;
            }
            message = null;
            return true;
        }

        #endregion
    }

    #endregion
}

/// <summary>
/// Masks personal text for titles that others may see: the first and last characters stay, the
/// rest become '*'. Also writes setting values in their canonical text form.
/// </summary>
internal static class TextUtils
{
    /// <summary>
    /// "True" or "False", as bool.Parse reads it back.
    /// </summary>
    public static string FormatValue(bool value)
    {
        return value.ToString();
    }

    /// <summary>
    /// Invariant digits, as the setting rules parse them back.
    /// </summary>
    public static string FormatValue(int value)
    {
        return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public static string MaskIdentifier(string text)
    {
        if (string.IsNullOrEmpty(text) || text.Length <= 2)
        {
            return text;
        }
        return text[0] + new string('*', text.Length - 2) + text[text.Length - 1];
    }

    /// <summary>
    /// Masks the part before '@' and keeps the domain.
    /// </summary>
    public static string MaskEmail(string text)
    {
        int at = text?.IndexOf('@') ?? -1;
        if (at < 0)
        {
            return MaskIdentifier(text);
        }
        return MaskIdentifier(text.Substring(0, at)) + text.Substring(at);
    }
}

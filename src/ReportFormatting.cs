/*
 * Static helpers that build report text: safe file names, localized report-kind names, and person
 * titles with a culture-formatted date.
 */
using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using Gallabex.BaseDataTypes;

internal static class ReportFormatting
{
    [Pure]
    public static string ToSafeFileName(string name, string suffix)
    {
        // Colons become underscores before sanitizing, and the suffix is added afterwards, so it
        // is not sanitized.
        string result = PathHelper.SanitizeFileName(name.Replace(':', '_'), '-');
        if (!string.IsNullOrEmpty(suffix))
        {
            result += suffix;
        }
        return result;
    }

    [Pure]
    public static string GetReportKindName(ReportKind kind, CultureInfo culture)
    {
        switch (kind)
        {
            case ReportKind.Summary:
                return Gallabex.BaseDataTypes.Properties.Resources.ResourceManager.GetString(StringTable.Resolve(1922793514), culture);
            case ReportKind.Biomech:
                return Gallabex.BaseDataTypes.Properties.Resources.ResourceManager.GetString(StringTable.Resolve(1922805449), culture);
            // Kinds without a resource entry fall back to the enum member name.
            default:
                return kind.ToString();
        }
    }

    [Pure]
    public static string FormatPersonTitle(PersonIdentity person, DateTimeOffset date, CultureInfo culture, bool full)
    {
        // Local file names get no date; every other identity gets a separator and the date.
        if (person.Kind == PersonIdentityKind.LocalFileName)
        {
            return person.FormatForTitle(full);
        }
        // Only the clock time is formatted, so the offset does not affect the text.
        return person.FormatForTitle(full) + StringTable.Resolve(1922795229) + ToFormattedDate((DateTimeOffset)date.DateTime, culture);
    }

    [Pure]
    public static string ToFormattedDate(this DateTimeOffset date, CultureInfo culture)
    {
        return date.DateTime.ToString(StringTable.Resolve(1922795221), culture);
    }
}

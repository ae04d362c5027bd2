using Gallabex.Lab;
using Gallabex.Lab.Properties;

public static class ReportFormatExtensions
{
    public static string GetResourceText(this ReportFormat format)
    {
        // The resource key is "Report" plus the enum name. For example, Html looks up
        // "ReportHtml".
        return Resources.ResourceManager.GetString("Report" + format.ToString());
    }
    public static string GetResourceText(this ReportFormat format, System.Globalization.CultureInfo cultureInfo)
    {
        return Resources.ResourceManager.GetString("Report" + format.ToString(), cultureInfo);
    }
    public static string GetFormatLabel(this ReportFormat format)
    {
        // Only Html maps to ".html", and every other value falls back to ".pdf".
        switch (format)
        {
            case ReportFormat.Html:
                return ".html";
        }
        return ".pdf";
    }

    public static string GetFullDescription(this ReportFormat format)
    {
        return format.GetResourceText() + " | *" + format.GetFormatLabel();
    }
}

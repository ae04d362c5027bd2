using Gallabex.BaseDataTypes;
using Gallabex.Lab;
using Gallabex.Lab.Properties;

public static class ReportFormatExtensions
{
    public static string GetResourceText(this ReportFormat format)
    {
        // The resource key is "ReportFormat" plus the enum name. For example, Html looks up
        // "ReportFormatHtml".
        return Resources.ResourceManager.GetString("ReportFormat" + format.ToString());
    }
    public static string GetResourceText(this ReportFormat format, System.Globalization.CultureInfo cultureInfo)
    {
        return Resources.ResourceManager.GetString("ReportFormat" + format.ToString(), cultureInfo);
    }
    public static string GetFormatLabel(this ReportFormat format)
    {
        // The two page images are PNG files; every other value falls back to ".pdf".
        switch (format)
        {
            case ReportFormat.Html:
                return ".html";
            case ReportFormat.CurrentPageAsPng:
            case ReportFormat.ImageWithDrawings:
                return ".png";
        }
        return ".pdf";
    }

    public static string GetFullDescription(this ReportFormat format)
    {
        return format.GetResourceText() + " | *" + format.GetFormatLabel();
    }
}

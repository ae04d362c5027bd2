using System;
using System.Globalization;
using System.Linq.Expressions;
using PdfSharp.Fonts;
using PdfSharp.Snippets.Font;

/// <summary>
/// Base of the reports, pages and painters: the culture their texts and numbers are made in.
/// </summary>
public abstract class ChartBase
{
    /// <summary>
    /// PDFsharp draws text only through a font resolver. Under Windows it may use the installed
    /// fonts; a family it cannot find there (the report's font names are hidden) and every family
    /// elsewhere goes to PDFsharp's own failsafe resolver, unless the program set a resolver.
    /// </summary>
    static ChartBase()
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }
        if (GlobalFontSettings.FontResolver == null && GlobalFontSettings.FallbackFontResolver == null)
        {
            GlobalFontSettings.FallbackFontResolver = new FailsafeFontResolver();
        }
    }

    protected ChartBase(CultureInfo culture)
    {
        Culture = culture;
    }

    protected CultureInfo Culture { get; }

    /// <summary>
    /// The text of a resource property in this culture.
    /// </summary>
    protected string Localize(Expression<Func<string>> expression)
    {
        return EnumHelper.GetMemberDisplayName(expression, Culture);
    }
}

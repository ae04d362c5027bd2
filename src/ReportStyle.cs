/*
 * Fixed appearance settings for the PDF report built with PdfSharp: default unit, A4 landscape
 * page, padding, colours, text label styles, solid and dashed stroke styles, chart size and
 * margins, plus a lookup for the gender label. Every field is static readonly and set once during
 * type initialization, and each text style takes its label from a StringTable id.
 */
using PdfSharp;
using PdfSharp.Drawing;

using Gallabex.BaseDataTypes;

using System.Windows;

using XColor = PdfSharp.Drawing.XColor;

static class ReportStyle
  {
  public static readonly XGraphicsUnit DefaultUnit = XGraphicsUnit.Millimeter;
  public static readonly PageSize DefaultPageSize = PageSize.A4;
  public static readonly PageOrientation DefaultOrientation = PageOrientation.Landscape;
  /// <summary>
  /// Thickness(20) pads all four sides by 20; read in millimetres on A4 landscape, 297 by 210, that
  /// leaves 257 by 170 for content.
  /// </summary>
  public static readonly Thickness PagePadding = new Thickness (20);
  public static readonly XColor BackgroundColor = XColors.White;

  /// <summary>
  /// Differs from WarningLabelStyle only in colour; colours from three-argument FromArgb are fully
  /// opaque.
  /// </summary>
  public static readonly ColorLabelStyle NormalLabelStyle = new ColorLabelStyle
    {
    Color = XColor.FromArgb ( 20, 20, 20 ),
    Label = StringTable.Resolve ( 1922764827 ),
    Size = 3,
    };
  public static readonly ColorLabelStyle WarningLabelStyle = new ColorLabelStyle
    {
    Color = XColor.FromArgb ( 255, 38, 0 ),
    Label = StringTable.Resolve ( 1922764827 ),
    Size = 3,
    };

  /// <summary>
  /// Same as NormalLabelStyle except that IsVisible is set; styles without it keep
  /// ColorLabelStyle's default.
  /// </summary>
  public static readonly ColorLabelStyle BoldLabelStyle = new ColorLabelStyle
    {
    Color = XColor.FromArgb ( 20, 20, 20 ),
    Label = StringTable.Resolve ( 1922764827 ),
    Size = 3,
    IsVisible = true,
    };

  /// <summary>
  /// Same RGB as PrimaryColor but a separate field, so changing one leaves the other as it is.
  /// </summary>
  public static readonly XColor AccentColor = XColor.FromArgb ( 51, 102, 255 );

  public static readonly ColorLabelStyle HeaderStyle = new ColorLabelStyle
    {
    Color = XColors.White,
    Label = StringTable.Resolve ( 1922764827 ),
    Size = 3.9
    };
  public static readonly double LineSpacing = 5.2;

  public static readonly ColorLabelStyle SubtitleStyle = new ColorLabelStyle
    {
    Color = XColor.FromArgb ( 40, 40, 40 ),
    Label = StringTable.Resolve ( 1922764813 ),
    Size = 3.5
    };

  /// <summary>
  /// Matches SubtitleStyle except for size 3 instead of 3.5; both resolve the same StringTable id.
  /// </summary>
  public static readonly ColorLabelStyle BodyStyle = new ColorLabelStyle
    {
    Color = XColor.FromArgb ( 40, 40, 40 ),
    Label = StringTable.Resolve ( 1922764813 ),
    Size = 3
    };

  public static readonly double SectionSpacing = 10;
  public static readonly ColorLabelStyle NoteStyle = new ColorLabelStyle
    {
    Color = XColor.FromArgb ( 40, 40, 40 ),
    Label = StringTable.Resolve ( 1922764827 ),
    Size = 3
    };

  public static readonly double SmallTextSize = 4.3;

  public static readonly double BorderWidth = 0.5;
  public static readonly double Tolerance = 0.1;

  public static readonly XColor PrimaryColor = XColor.FromArgb ( 51, 102, 255 );
  public static readonly XColor SecondaryColor = XColor.FromArgb ( 0, 171, 234 );

  public static readonly ColorLabelStyle InverseBoldStyle = new ColorLabelStyle
    {
    Color = XColors.White,
    Label = StringTable.Resolve ( 1922764827 ),
    Size = 3,
    IsVisible = true,
    };

  public static readonly ColorLabelStyle BoldTextStyle = new ColorLabelStyle
    {
    Color = XColors.Black,
    Label = StringTable.Resolve ( 1922764827 ),
    Size = 3,
    IsVisible = true,
    };


  public static readonly DashedStroke GridLine
    = new DashedStroke { Color = XColor.FromArgb ( 20, 20, 20 ), Width = 0.15 };

  /// <summary>
  /// MaxScale is ten times MinScale.
  /// </summary>
  public static readonly double MinScale = 1;

  public static readonly double MaxScale = 10;

  /// <summary>
  /// Strokes that set no DashStyle keep DashedStroke's default pattern.
  /// </summary>
  public static readonly DashedStroke FaintLine = new DashedStroke
    {
    Color = XColor.FromArgb ( 100, 100, 100 ),
    Width = 0.10
    };
  /// <summary>
  /// Holds the same values as AlertLine but is set separately.
  /// </summary>
  public static readonly DashedStroke WarningDashedLine = new DashedStroke
    {
    Color = XColor.FromArgb ( 255, 38, 0 ),
    Width = 0.30,
    DashStyle = XDashStyle.Dash
    };
  public static readonly DashedStroke BlueLine = new DashedStroke
    {
    Color = XColor.FromArgb ( 96, 149, 201 ),
    Width = 0.30,
    };
  public static readonly DashedStroke MagentaDashedLine = new DashedStroke
    {
    Color = XColors.DarkMagenta,
    Width = 0.50,
    DashStyle = XDashStyle.Dot
    };
  public static readonly DashedStroke AlertLine = new DashedStroke
    {
    Color = XColor.FromArgb ( 255, 38, 0 ),
    Width = 0.30,
    DashStyle = XDashStyle.Dash
    };
  /// <summary>
  /// Uses XDashStyle.Dot, while OrangeDottedLine uses DashDot and GreenDotDashLine uses DashDotDot,
  /// so the pattern comes from DashStyle and not from the field name.
  /// </summary>
  public static readonly DashedStroke BlueDashedLine = new DashedStroke
    {
    Color = XColor.FromArgb ( 96, 149, 201 ),
    Width = 0.30,
    DashStyle = XDashStyle.Dot
    };
  public static readonly DashedStroke OrangeDottedLine = new DashedStroke
    {
    Color = XColors.Orange,
    Width = 0.30,
    DashStyle = XDashStyle.DashDot
    };
  public static readonly DashedStroke GreenDotDashLine = new DashedStroke
    {
    Color = XColors.Green,
    Width = 0.30,
    DashStyle = XDashStyle.DashDotDot
    };
  /// <summary>
  /// Static field initializers run in textual order, so AlertLine and BlueDashedLine must stay
  /// declared above these lines, or these fields would read them before they are set.
  /// </summary>
  public static readonly DashedStroke ActiveAlertLine = AlertLine;
  public static readonly DashedStroke ActiveBlueLine = BlueDashedLine;
  public static readonly DashedStroke GreenLine = new DashedStroke
    {
    Color = XColor.FromArgb ( 38, 255, 0 ),
    Width = 0.5,
    DashStyle = XDashStyle.Dash
    };
  public static readonly DashedStroke BlueThinLine = new DashedStroke
    {
    Color = XColor.FromArgb ( 38, 0, 255 ),
    Width = 0.30
    };
  /// <summary>
  /// The chart is twice as wide as it is tall, 110 by 55.
  /// </summary>
  public static readonly double ChartWidth = 110;
  public static readonly double ChartHeight = 55;

  /// <summary>
  /// Left and right margins together take 80, top and bottom together 75.
  /// </summary>
  public static readonly double LeftMargin = 40;
  public static readonly double TopMargin = 35;
  public static readonly double RightMargin = 40;
  public static readonly double TickLength = 5;
  public static readonly double BottomMargin = 40;
  public static readonly double LabelOffset = 7;

  public static readonly DashedStroke RedLine = new DashedStroke
    {
    Color = XColors.Red,
    Width = 0.60
    };
  public static readonly DashedStroke SolidGreenLine = new DashedStroke
    {
    Color = XColors.Green,
    Width = 0.60
    };
  public static readonly DashedStroke CyanLine = new DashedStroke
    {
    Color = XColor.FromArgb ( 0, 163, 215 ),
    Width = 0.50
    };
  /// <summary>
  /// Same colour and dash as AlertLine but at width 0.5 instead of 0.30.
  /// </summary>
  public static readonly DashedStroke ThickRedDashedLine
    = new DashedStroke
      {
      Color = XColor.FromArgb ( 255, 38, 0 ),
      DashStyle = XDashStyle.Dash,
      Width = 0.5
      };


  /// <summary>
  /// Only Gender.Female gets its own label; every other value, including any added to the enum
  /// later, falls to the default label.
  /// </summary>
  public static string GenderLabel ( Gender a )
    {
    switch ( a )
      {
      case Gender.Female:
        return StringTable.Resolve ( 1922764921 );
      default:
        return StringTable.Resolve ( 1922764884 );
      }
    }
  }

/*
 * Holds the styling for the PDF report in one place: page format, resolved strings, colours,
 * sizes, and factories for pens, brushes and label styles. Static fields initialize in textual
 * order. Entries derived from others, such as DefaultFont, BodyAxisColor, ColumnGap, ArcShift, the
 * diameters and the inner sizes, therefore rely on their sources being declared above them. Each
 * factory method builds a new object per call, so a caller's changes stay local, and most of them
 * multiply a line width or label size by the scale argument a. The Gender methods choose between
 * two resolved strings.
 */
using Gallabex.BaseDataTypes;

internal static class ReportStyles {
  /// <summary>
  /// Read once from FontSettings when the class initializes and used by every label style factory;
  /// it is declared first so later initializers see it already set.
  /// </summary>
  private static readonly string defaultFontName = FontSettings.DefaultFontName;
  public static readonly PdfSharp.Drawing.XGraphicsUnit PageUnit = PdfSharp.Drawing.XGraphicsUnit.Point;
  /// <summary>
  /// PaperSize serves PdfSharp page setup and DocumentPageFormat the MigraDoc document model; both
  /// are A4.
  /// </summary>
  public static readonly PdfSharp.PageSize PaperSize = PdfSharp.PageSize.A4;
  public static readonly MigraDoc.DocumentObjectModel.PageFormat DocumentPageFormat = MigraDoc.DocumentObjectModel.PageFormat.A4;
  public static readonly string ReportTitle = StringTable.Resolve(1922786986);
  public static readonly string ReportSubtitle = StringTable.Resolve(1922786961);
  public static readonly string ReportHeader = StringTable.Resolve(1922787065);
  public static readonly string ReportFooter = StringTable.Resolve(1922787046);
  public static readonly string ReportNote = StringTable.Resolve(1922787030);
  /// <summary>
  /// MigraDoc Color values feed the document model and XColor values feed PdfSharp drawing;
  /// TextColor and BodyColor are the same RGB 66, 62, 63 in the two types.
  /// </summary>
  public static readonly MigraDoc.DocumentObjectModel.Color DarkGray = new MigraDoc.DocumentObjectModel.Color(36, 36, 36);
  public static readonly MigraDoc.DocumentObjectModel.Color TextColor = new MigraDoc.DocumentObjectModel.Color(66, 62, 63);
  public static readonly PdfSharp.Drawing.XColor BodyColor = PdfSharp.Drawing.XColor.FromArgb(66, 62, 63);
  public static readonly MigraDoc.DocumentObjectModel.Color LightGray = new MigraDoc.DocumentObjectModel.Color(167, 167, 167);
  public static readonly PdfSharp.Drawing.XColor GrayColor = PdfSharp.Drawing.XColor.FromArgb(188, 188, 188);
  public static readonly MigraDoc.DocumentObjectModel.Color LightGrayColor = new MigraDoc.DocumentObjectModel.Color(211, 211, 211);
  public static readonly PdfSharp.Drawing.XColor PaleGrayColor = PdfSharp.Drawing.XColor.FromArgb(217, 217, 217);
  public static readonly PdfSharp.Drawing.XColor PurpleColor = PdfSharp.Drawing.XColor.FromArgb(135, 105, 172);
  public static readonly PdfSharp.Drawing.XColor BlueColor = PdfSharp.Drawing.XColor.FromArgb(57, 109, 190);
  public static readonly PdfSharp.Drawing.XColor LightBlueColor = PdfSharp.Drawing.XColor.FromArgb(81, 132, 204);
  public static readonly PdfSharp.Drawing.XColor MagentaColor = PdfSharp.Drawing.XColor.FromArgb(175, 16, 142);
  public static readonly PdfSharp.Drawing.XColor WhiteColor = PdfSharp.Drawing.XColor.FromArgb(255, 255, 255);
  /// <summary>
  /// The four-argument FromArgb takes alpha first; 128 of 255 gives white at about half opacity.
  /// </summary>
  public static readonly PdfSharp.Drawing.XColor TransparentWhiteColor = PdfSharp.Drawing.XColor.FromArgb(128, 255, 255, 255);
  public static readonly string DefaultFont = defaultFontName;
  /// <summary>
  /// Fixed dimensions used as they are, unlike the factory methods below, which multiply by their
  /// scale argument.
  /// </summary>
  public static readonly double LabelSize = 7.5;
  public static readonly double CaptionSize = 7.5;
  public static readonly double ChartWidth = 200;
  public static readonly double ChartHeight = 200;
  public static readonly double ColumnWidth = 88;
  public static readonly double RowHeight = 35;
  public static readonly double LineWidthThin = 1.25;
  public static readonly double Margin = 5;
  public static readonly double Padding = 5;
  public static readonly double BoxWidth = 200;
  public static readonly double IconSize = 30;
  public static readonly double BoxHeight = 60;
  public static readonly double SpacingSmall = 20;
  public static readonly double LineWidth = 1.0;
  /// <summary>
  /// Assigning a string uses the PdfSharp XUnit implicit conversion, which parses a number with an
  /// optional unit when the class initializes; a string it can't parse would fail the static
  /// initializer, and every later use of the class would then throw TypeInitializationException.
  /// </summary>
  public static readonly PdfSharp.Drawing.XUnit TopMargin = StringTable.Resolve(1922786461);
  public static readonly PdfSharp.Drawing.XUnit BottomMargin = StringTable.Resolve(1922787626);
  public static readonly PdfSharp.Drawing.XUnit LeftMargin = StringTable.Resolve(1922787616);
  public static readonly PdfSharp.Drawing.XUnit RightMargin = StringTable.Resolve(1922787626);
  public static readonly PdfSharp.Drawing.XUnit GapWidth = StringTable.Resolve(1922787605);
  /// <summary>
  /// Takes GapWidth's value, so GapWidth must stay declared above it or ColumnGap would read the
  /// default zero.
  /// </summary>
  public static readonly PdfSharp.Drawing.XUnit ColumnGap = GapWidth;
  public static readonly PdfSharp.Drawing.XUnit LineSpacing = StringTable.Resolve(1922787593);
  /// <summary>
  /// These copy colours declared earlier; placed above their sources, they would get the XColor
  /// default instead.
  /// </summary>
  public static readonly PdfSharp.Drawing.XColor BodyAxisColor = BodyColor;
  public static readonly PdfSharp.Drawing.XColor WhiteFill = WhiteColor;
  public static readonly PdfSharp.Drawing.XColor SecondaryAxisColor = BodyAxisColor;
  public static readonly double HeadingSize = 8.125;
  public static readonly double MinorOffset = 3.1;
  public static readonly PdfSharp.Drawing.XColor GridColor = BodyColor;
  public static readonly double TickLength = 10.0;
  public static readonly double TickOffset = -5.0;
  public static readonly double BodySize = 8.0;
  public static readonly double ThinLine = 1.875;
  public static readonly PdfSharp.Drawing.XColor MarkerColor = LightBlueColor;
  public static readonly PdfSharp.Drawing.XColor AccentColor = MagentaColor;
  public static readonly double StrokeWidth = 1.25;
  public static readonly double ArrowWidth = 1.25;
  public static readonly double SmallSize = 7.0;
  public static readonly double ArcRadius = 4.11;
  public static readonly double ArcOffset = 3.56;
  /// <summary>
  /// -0.30 × 3.56 gives -1.068.
  /// </summary>
  public static readonly double ArcShift = -0.30*ArcOffset;
  public static readonly DotStyle HighlightStroke = new DotStyle{Color = PurpleColor, Radius = 1.0};
  public static readonly double CircleRadius = 36;
  /// <summary>
  /// CircleDiameter is 72 and InnerRadius is 0.70 × 36 = 25.2; Radius and Diameter hold the same
  /// numbers as separate fields.
  /// </summary>
  public static readonly double CircleDiameter = 2*CircleRadius;
  public static readonly double Radius = 36;
  public static readonly double Diameter = 2*Radius;
  public static readonly double TinyLine = 1.78;
  public static readonly double LetterSpacing = 14.2;
  public static readonly double InnerRadius = 0.70*CircleRadius;
  public static readonly double DotSize = 3.0;
  public static readonly double ScaleHeight = 50.0;
  public static readonly double ScaleWidth = 21.0;
  public static readonly double ShortLine = 1.25;
  /// <summary>
  /// The inner box is 70% of the outer one: 0.70 × 50 = 35 high and 0.70 × 21 = 14.7 wide.
  /// </summary>
  public static readonly double InnerHeight = 0.70*ScaleHeight;
  public static readonly double InnerWidth = 0.70*ScaleWidth;
  /// <summary>
  /// Only Gender.Female gets the first string; every other Gender value gets the second.
  /// </summary>
  public static string GenderLabelFor(Gender a) {
    return a == Gender.Female ? StringTable.Resolve(1922787709) : StringTable.Resolve(1922787667);
  }
  public static string GenderShortLabelFor(Gender a) {
    return a == Gender.Female ? StringTable.Resolve(1922787755) : StringTable.Resolve(1922787712);
  }
  public static string GenderLongLabelFor(Gender a) {
    return a == Gender.Female ? StringTable.Resolve(1922787799) : StringTable.Resolve(1922787368);
  }
  public static string GenderSymbolFor(Gender a) {
    return a == Gender.Female ? StringTable.Resolve(1922787451) : StringTable.Resolve(1922787407);
  }
  public static string GenderTitleFor(Gender a) {
    return a == Gender.Female ? StringTable.Resolve(1922787493) : StringTable.Resolve(1922787576);
  }
  /// <summary>
  /// Width is 0.625 times the scale, so a = 2 gives a 1.25 pen; CreateLightPen and
  /// CreatePaleGrayPen build the same pen.
  /// </summary>
  public static PdfSharp.Drawing.XPen CreateThinPaleGrayPen(double a) {
    return new PdfSharp.Drawing.XPen(PaleGrayColor, 0.625*a);
  }
  public static PdfSharp.Drawing.XBrush CreateWhiteBrush() {
    return new PdfSharp.Drawing.XSolidBrush(WhiteColor);
  }
  public static ColorLabelStyle CreateGridStyle(double a) {
    // Size is 7.5 × a, so a = 2 gives 15.
    return new ColorLabelStyle{Color = BodyColor, Label = defaultFontName, Size = 7.5*a};
  }
  public static ColorLabelStyle CreateSmallGridStyle(double a) {
    // The style starts from default(ColorLabelStyle), so any field not set here, such as
    // IsVisible, keeps its default value.
    ColorLabelStyle s;
    s = default(ColorLabelStyle);
    s.Color = BodyColor;
    s.Label = defaultFontName;
    s.Size = 6*a;
    return s;
  }
  public static PdfSharp.Drawing.XBrush CreateAccentBrush() {
    return new PdfSharp.Drawing.XSolidBrush(MagentaColor);
  }
  public static ColorLabelStyle CreateWhiteMarkerStyle() {
    // Size is fixed at 6 × 1.25 = 7.5 and takes no scale argument.
    return new ColorLabelStyle{Color = WhiteColor, Label = defaultFontName, Size = 6*1.25};
  }
  public static PdfSharp.Drawing.XPen CreateAxisPen(double a, bool s) {
    // Same colour as CreateGridPen, since BodyAxisColor and GridColor both copy BodyColor, and the
    // same 1.25 × a width, but with round caps.
    PdfSharp.Drawing.XPen pen = new PdfSharp.Drawing.XPen(BodyAxisColor, 1.25*a);
    pen.LineCap = PdfSharp.Drawing.XLineCap.Round;
    return pen;
  }
  public static PdfSharp.Drawing.XPen CreateGridPen(double a) {
    return new PdfSharp.Drawing.XPen(GridColor, 1.25*a);
  }
  public static PdfSharp.Drawing.XPen CreateDashedPen(double a) {
    // Zero-length dashes with round caps draw as dots, and the 2 in the pattern sets the gap
    // between them.
    var s = new PdfSharp.Drawing.XPen(GridColor, 1.25*a) {
      LineCap = PdfSharp.Drawing.XLineCap.Round,
      DashOffset = 0.0,
      DashPattern = new double[] { 0.0, 2.0 },
      DashStyle = PdfSharp.Drawing.XDashStyle.Custom
    };
    return s;
  }
  public static ColorLabelStyle CreateDefaultMarkerStyle(double a) {
    // Delegates to CreateTickStyle, so marker and tick labels share the size 10 × a.
    return CreateTickStyle(a);
  }
  public static ColorLabelStyle CreateLightMarkerStyle(double a) {
    ColorLabelStyle s;
    s = default(ColorLabelStyle);
    s.Color = GrayColor;
    s.Label = defaultFontName;
    s.Size = 7.5*a;
    return s;
  }
  public static PdfSharp.Drawing.XBrush CreateBodyBrush(double a) {
    return new PdfSharp.Drawing.XSolidBrush(BodyColor);
  }
  public static ColorLabelStyle CreateLargeMarkerStyle(double a) {
    ColorLabelStyle s;
    s = default(ColorLabelStyle);
    s.Color = BodyColor;
    s.Label = defaultFontName;
    s.Size = 12.5*a;
    return s;
  }
  public static PdfSharp.Drawing.XPen CreateLightPen(double a) {
    return new PdfSharp.Drawing.XPen(PaleGrayColor, 0.625*a);
  }
  public static PdfSharp.Drawing.XBrush CreateWhiteFill() {
    return new PdfSharp.Drawing.XSolidBrush(WhiteColor);
  }
  public static PdfSharp.Drawing.XPen CreateBodyPen(double a) {
    return new PdfSharp.Drawing.XPen(BodyColor, 0.625*a);
  }
  public static ColorLabelStyle CreateFilledMarkerStyle(double a) {
    ColorLabelStyle s;
    s = default(ColorLabelStyle);
    s.Color = BodyColor;
    s.Label = defaultFontName;
    // This is the only factory here that sets IsVisible; the others leave it at its default.
    s.IsVisible = true;
    s.Size = 7.5*a;
    return s;
  }
  public static PdfSharp.Drawing.XPen CreatePaleGrayPen(double a) {
    return new PdfSharp.Drawing.XPen(PaleGrayColor, 0.625*a);
  }
  public static PdfSharp.Drawing.XBrush CreateTransparentBrush() {
    // Fills drawn with this brush let what is beneath show through at about half strength.
    return new PdfSharp.Drawing.XSolidBrush(TransparentWhiteColor);
  }
  public static ColorLabelStyle CreateTickStyle(double a) {
    ColorLabelStyle s;
    s = default(ColorLabelStyle);
    s.Color = BodyColor;
    s.Label = defaultFontName;
    // Size is 10 × a; with a = 0.75 it equals LabelSize, 7.5.
    s.Size = 10*a;
    return s;
  }
}

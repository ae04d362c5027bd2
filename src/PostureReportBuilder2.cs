/*
 * Builds a paginated MigraDoc document of assessment figures and texts, then prepares it for
 * drawing one page at a time. The constructor reads header values from the record and report
 * parameters, builds the document once, and renders two clones of it: one without a footer and one
 * with a footer added by AddFooter. Each PageRenderer receives both prepared renderers and its
 * page index. Paragraph styles are registered under names kept in fields, and later steps refer to
 * them by name, so CreateStyles runs before any content is added. Four figure pages share one
 * layout routine that takes callbacks for the figure row and two text columns, while localized
 * texts with simple XML markup become styled paragraphs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;
using PdfSharp.Drawing;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment;
using Gallabex.Reports.Properties;
using Unit = MigraDoc.DocumentObjectModel.Unit;

public sealed partial class PostureReportBuilder2 : ChartBase
{
    #region Construction and Finalization

    /// <summary>
    /// Initializes a new instance of the <see cref="PostureReportBuilder2"/> class.
    /// </summary>
    /// <param name="bundle">The bundle with assessment data.</param>
    /// <param name="record">The record with original data.</param>
    internal PostureReportBuilder2(AssessmentBundle bundle, Record record, CultureInfo cultureInfo, string userDataDirectory,
        PersonPhoto userData)
        : base(cultureInfo)
    {
        // The constructor order matters: CreateDocument fills m_Params, and AddFooter reads it
        // when the footered clone is made below.
        this.m_bundle = bundle;
        this.m_Record = record;
        this.m_ReportParams = userData;
        this.m_UserDataDirectory = userDataDirectory;
        // The built document is kept as a template and never rendered directly; only its clones
        // are prepared, so each renderer owns its own copy.
        this.m_Document = CreateDocument();
        var documentForRendering = this.m_Document.Clone();
        this.m_Renderer = new DocumentRenderer(documentForRendering);
        // PrepareDocument formats the clone, and PageCount is read from this formatted result, so
        // m_Renderer must be assigned and prepared before the page range below is built.
        this.m_Renderer.PrepareDocument();
        // A second clone gets the footer and its own renderer, and each PageRenderer receives both
        // the footerless and the footered renderer.
        var documentForSingleElementRendering = this.CreateFooteredDocument();
        var renderer = new DocumentRenderer(documentForSingleElementRendering);
        renderer.PrepareDocument();
        // One PageRenderer is created per formatted page of the footerless clone, with indices 0
        // to PageCount - 1, and GetPageRenderer looks them up by that index.
        this.m_ItemRenderers = Enumerable.Range(0, this.PageCount).
            Select(pageIndex =>
                    new PageRenderer(this.m_Renderer,
                        renderer,
                        pageIndex)).
            ToArray();
    }

    #endregion // Construction and Finalization

    #region Interface ChartBase

    /// <summary>
    /// Gets the count of pages in the report.
    /// </summary>
    public int PageCount => this.m_Renderer.FormattedDocument.PageCount;

    /// <summary>
    /// Gets the first page of the report.
    /// </summary>
    public int GetStartPage() => 1;

    /// <summary>
    /// Gets the renderer of the specified page.
    /// </summary>
    /// <param name="itemIndex">Index of the page.</param>
    public IPageSource GetPageRenderer(int itemIndex) => this.m_ItemRenderers[itemIndex];

    /// <summary>
    /// Clones the template and adds a footer to the copy, so the template in m_Document itself
    /// stays footerless.
    /// </summary>
    public Document CreateFooteredDocument()
    {
        var result = this.m_Document.Clone();
        AddFooter(result);
        return result;
    }

    #endregion // Interface ChartBase

    #region Document Creation

    /// <summary>
    /// Sections are added in this order, and each one starts on a new page: title page, overview,
    /// alignment, side bend, squat, balance.
    /// </summary>
    private Document CreateDocument()
    {
        // Must run first, because the title page and the figure constructors read m_Params.
        GetParamsWithDefaults();
        var result = new Document();
        // Styles are created before content because paragraphs later set their Style to the names
        // stored here.
        CreateStyles(result);
        CreateSectionTitles(result);
        CreateOverviewPage(result);
        CreatePageAlignment1And2(result);
        CreatePageSideBend1And2(result);
        CreatePageSquat1And2(result);
        CreatePageBalance1And2(result);
        return result;
    }

    /// <summary>
    /// Gathers the header values once into m_Params. An identity attached to the report parameters
    /// takes priority over the subject's own identity, and a missing subject yields Gender.Unknown.
    /// </summary>
    private void GetParamsWithDefaults()
    {
        var subject = this.m_Record.GetSubject();
        // use the identity given to the report if any
        var identity = this.m_ReportParams.GetIdentity();
        if (identity == null)
            identity = subject?.GetIdentity();
        // IsLocalFileName is false when no identity is found at all, and the title then falls back
        // to a fixed localized string.
        this.m_Params = new ReportHeader
        {
            IsLocalFileName = identity != null && identity.Kind == PersonIdentityKind.LocalFileName,
            Title = identity?.FormatForTitle(false) ?? StringTable.Resolve(1922786741),
            ReportDate = this.m_Record.GetCapturedAtDateTime(),
            GenderValue = subject?.GetGender() ?? Gender.Unknown,
            PhotoImage = this.m_ReportParams.GetPhoto(),
            Notes = this.m_ReportParams.GetNotes(),
        };
    }

    /// <summary>
    /// Registers the document styles and stores their names in fields so content code can refer to
    /// them. Every added style derives from the normal style, so the normal style's name must be
    /// resolved first.
    /// </summary>
    private void CreateStyles(Document document)
    {
        this.m_Style_Normal = StringTable.Resolve(1922786731);
        // The normal style already exists in the document's style collection and is edited in
        // place, not added.
        var normalStyle = document.Styles[this.m_Style_Normal];
        normalStyle.Font.Name = ReportStyles.DefaultFont;
        normalStyle.Font.Size = StringTable.Resolve(1922786718);
        normalStyle.ParagraphFormat.SpaceBefore = StringTable.Resolve(1922786707);
        normalStyle.ParagraphFormat.SpaceAfter = StringTable.Resolve(1922786707);

        // The small, big and warning labels and the text over pictures share one font size and one
        // exact line spacing, so their lines sit on a common grid.
        Unit labelFontUnit = StringTable.Resolve(1922786697);
        Unit labelLineSpacingUnit = StringTable.Resolve(1922786815);

        this.m_Style_SmallLabel = StringTable.Resolve(1922801432);
        var pageAlignLabel = document.Styles.AddStyle(this.m_Style_SmallLabel, this.m_Style_Normal);
        pageAlignLabel.Font.Size = labelFontUnit;
        pageAlignLabel.ParagraphFormat.LineSpacingRule = LineSpacingRule.Exactly;
        pageAlignLabel.ParagraphFormat.LineSpacing = labelLineSpacingUnit;
        // Same value as the line spacing, so the space between label paragraphs equals one label
        // line.
        pageAlignLabel.ParagraphFormat.SpaceAfter = labelLineSpacingUnit; // space below text - same value as line spacing

        this.m_Style_PageSectionCaption = StringTable.Resolve(1922786802);
        var pageSectionCaptionStyle = document.Styles.AddStyle(this.m_Style_PageSectionCaption, this.m_Style_Normal);
        pageSectionCaptionStyle.Font.Size = StringTable.Resolve(1922786782);
        pageSectionCaptionStyle.ParagraphFormat.SpaceBefore = StringTable.Resolve(1922786771);
        pageSectionCaptionStyle.ParagraphFormat.SpaceAfter = StringTable.Resolve(1922786771);

        // Bold label that gets an extra line of space above it, so it separates blocks of
        // small-label text.
        this.m_Style_BigLabel = StringTable.Resolve(1922786760);
        var bigLabelStyle = document.Styles.AddStyle(this.m_Style_BigLabel, this.m_Style_Normal);
        bigLabelStyle.Font.Size = labelFontUnit;
        bigLabelStyle.Font.Bold = true;
        bigLabelStyle.ParagraphFormat.LineSpacingRule = LineSpacingRule.Exactly;
        bigLabelStyle.ParagraphFormat.LineSpacing = labelLineSpacingUnit;
        bigLabelStyle.ParagraphFormat.SpaceBefore = labelLineSpacingUnit;
        bigLabelStyle.ParagraphFormat.SpaceAfter = StringTable.Resolve(1922786356);

        // Like the big label, but underlined instead of bold.
        this.m_Style_BigLabelWarning = StringTable.Resolve(1922786346); // underlined label
        var bigLabelWarningStyle = document.Styles.AddStyle(this.m_Style_BigLabelWarning, this.m_Style_Normal);
        bigLabelWarningStyle.Font.Size = labelFontUnit;
        bigLabelWarningStyle.Font.Underline = Underline.Single;
        bigLabelWarningStyle.ParagraphFormat.LineSpacingRule = LineSpacingRule.Exactly;
        bigLabelWarningStyle.ParagraphFormat.LineSpacing = labelLineSpacingUnit;
        bigLabelWarningStyle.ParagraphFormat.SpaceBefore = labelLineSpacingUnit;
        bigLabelWarningStyle.ParagraphFormat.SpaceAfter = StringTable.Resolve(1922786356);

        // Another existing style edited in place, with three tab stops: left, centered and
        // right-aligned.
        var headerStyle = document.Styles[StringTable.Resolve(1922786337)];
        headerStyle.Font.Size = StringTable.Resolve(1922786324);
        headerStyle.Font.Color = ReportStyles.LightGray;
        headerStyle.ParagraphFormat.AddTabStop(StringTable.Resolve(1922786707));
        headerStyle.ParagraphFormat.AddTabStop(StringTable.Resolve(1922786314), TabAlignment.Center);
        headerStyle.ParagraphFormat.AddTabStop(StringTable.Resolve(1922786431), TabAlignment.Right);

        this.m_Style_LargePageTitle = StringTable.Resolve(1922786419);
        var largePageTitleStyle = document.Styles.AddStyle(this.m_Style_LargePageTitle, this.m_Style_Normal);
        largePageTitleStyle.ParagraphFormat.Font.Size = StringTable.Resolve(1922786718);
        largePageTitleStyle.ParagraphFormat.Font.Color = ReportStyles.DarkGray;
        largePageTitleStyle.ParagraphFormat.Alignment = ParagraphAlignment.Center;

        // Also used for the height-loss line under the standing figures, not only for a name.
        this.m_Style_PatientName = StringTable.Resolve(1922786401);
        var patientNameStyle = document.Styles.AddStyle(this.m_Style_PatientName, this.m_Style_Normal);
        patientNameStyle.ParagraphFormat.Font.Size = StringTable.Resolve(1922786560);
        patientNameStyle.ParagraphFormat.Font.Color = ReportStyles.DarkGray;
        patientNameStyle.ParagraphFormat.Alignment = ParagraphAlignment.Center;
        patientNameStyle.ParagraphFormat.SpaceBefore = StringTable.Resolve(1922786324);

        // Centered label text, applied to note elements on the title page through a ValueOverrides
        // entry.
        this.m_Style_TextForShapesOverPictures = StringTable.Resolve(1922786383);
        var textForShapesOverPicturesStyle = document.Styles.AddStyle(this.m_Style_TextForShapesOverPictures, this.m_Style_Normal);
        textForShapesOverPicturesStyle.ParagraphFormat.Font.Size = labelFontUnit;
        textForShapesOverPicturesStyle.ParagraphFormat.Font.Color = ReportStyles.TextColor;
        textForShapesOverPicturesStyle.ParagraphFormat.LineSpacingRule = LineSpacingRule.Exactly;
        textForShapesOverPicturesStyle.ParagraphFormat.LineSpacing = labelLineSpacingUnit;
        textForShapesOverPicturesStyle.ParagraphFormat.Alignment = ParagraphAlignment.Center;

        this.m_Style_FooterFrame = StringTable.Resolve(1922786480);
        var footerFrameStyle = document.Styles.AddStyle(this.m_Style_FooterFrame, this.m_Style_Normal);
        // m_lineHeightInMm is an instance field initializer, so it is already set when the
        // constructor calls CreateDocument.
        footerFrameStyle.ParagraphFormat.Font.Size = this.m_lineHeightInMm;
        footerFrameStyle.ParagraphFormat.LineSpacingRule = LineSpacingRule.Exactly;
        footerFrameStyle.ParagraphFormat.LineSpacing = this.m_lineHeightInMm;
        footerFrameStyle.ParagraphFormat.Alignment = ParagraphAlignment.Left;
    }

    /// <summary>
    /// Adds a section with the report page format and symmetric left/right and top/bottom margins.
    /// Callers set the section start themselves.
    /// </summary>
    private Section CreateOneSection(Document document)
    {
        var result = document.AddSection();
        var pageSetup = result.PageSetup;
        pageSetup.PageFormat = ReportStyles.DocumentPageFormat;
        pageSetup.LeftMargin = StringTable.Resolve(1922786461);
        pageSetup.RightMargin = StringTable.Resolve(1922786461);
        pageSetup.TopMargin = StringTable.Resolve(1922786450);
        pageSetup.BottomMargin = StringTable.Resolve(1922786450);
        return result;
    }

    private void SetSectionPadding(Table table)
    {
        table.LeftPadding = 0; // no spaces before first column, because we want values and ratings right above each other
        table.RightPadding = 0; // the same for last column
        table.TopPadding = 0; // remove space above first row
        table.BottomPadding = 0; // remove space below last row
    }

    /// <summary>
    /// Each overload wraps its container in a local function that adds one new paragraph per call,
    /// so the shared parsing code can fill either a text frame or a table cell.
    /// </summary>
    private void AddTextWithFormatting(TextFrame textFrame, string text, ValueOverrides textRunConfig)
    {
        Paragraph CreateOneParagraph() => textFrame.AddParagraph();

        LoadAndPrepareXml(CreateOneParagraph, text, textRunConfig);
    }

    private void AddTextWithFormatting(Cell cell, string text, ValueOverrides textRunConfig)
    {
        Paragraph CreateOneParagraph() => cell.AddParagraph();

        LoadAndPrepareXml(CreateOneParagraph, text, textRunConfig);
    }

    /// <summary>
    /// Parses marked-up text and turns its elements into styled paragraphs created through
    /// createOneParagraph.
    /// </summary>
    private void LoadAndPrepareXml(Func<Paragraph> createOneParagraph, string text, ValueOverrides textRunConfig)
    {
        // The text is placed between two fixed strings before parsing; the first child of the
        // parsed document is then walked as the container of paragraph elements.
        var textWrapped = string.Concat(StringTable.Resolve(1922801188), text, StringTable.Resolve(1922801175));

        try
        {
            var xmlDocument = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the text are not fetched
            // while loading.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(textWrapped);
            // If parsing succeeds but an exception is thrown part-way through the walk, paragraphs
            // already added stay in place and the error paragraphs follow them.
            AddTextWithFormatting(createOneParagraph, xmlDocument.ChildNodes[0], textRunConfig);
        }
        catch (Exception e)
        {
            // Any failure is logged, and the report still builds: the error message and the raw
            // wrapped text are shown as two small-label paragraphs.
            Trace.TraceWarning(e.ToString());
            var paragraph1 = createOneParagraph();
            paragraph1.Style = this.m_Style_SmallLabel;
            paragraph1.AddText(e.Message);
            var paragraph2 = createOneParagraph();
            paragraph2.Style = this.m_Style_SmallLabel;
            paragraph2.AddText(textWrapped);
        }
    }

    /// <summary>
    /// Returns the style name mapped to htmlStyle when the override dictionary has that key.
    /// Otherwise it returns definition, including when the dictionary is null, which is what
    /// callers pass when no overrides are wanted.
    /// </summary>
    private static string LookupCustom(Dictionary<string, string> custom, string htmlStyle,
        string definition)
    {
        if (custom == null)
            return definition;
        return custom.TryGetValue(htmlStyle, out var msmlStyle)
            ? msmlStyle
            : definition;
    }

    /// <summary>
    /// Walks the top-level elements. Two element names become one paragraph each, in big-label or
    /// small-label style unless overridden, and a third name is a container whose children are
    /// handled as runs. Elements with any other name are ignored.
    /// </summary>
    private void AddTextWithFormatting(Func<Paragraph> createOneParagraph, XmlNode textNode, ValueOverrides textRunConfig)
    {
        foreach (XmlNode pNode in textNode)
        {
            // Text, whitespace and comment nodes between elements are skipped, so only element
            // children produce output.
            if (!(pNode is XmlElement))
                continue;

            var pStyle = pNode.Name;
            if (pStyle == StringTable.Resolve(1922786439))
            {
                var name = LookupCustom(textRunConfig?.Overrides, StringTable.Resolve(1922786439), this.m_Style_BigLabel);
                // InnerText flattens any nested markup inside the element into plain text.
                AddTextWithHeaderLineBreak(createOneParagraph, name, pNode.InnerText);
            }
            else if (pStyle == StringTable.Resolve(1922786558))
            {
                var name = LookupCustom(textRunConfig?.Overrides, StringTable.Resolve(1922786558), this.m_Style_SmallLabel);
                AddTextWithHeaderLineBreak(createOneParagraph, name, pNode.InnerText);
            }
            else if (pStyle == StringTable.Resolve(1922818728))
            {
                AddChildRuns(createOneParagraph, pNode, textRunConfig);
            }
        }
    }

    /// <summary>
    /// Handles the children of a container element. The two recognized run names each become a
    /// separate paragraph, so runs never share a line, and other children are dropped.
    /// </summary>
    private void AddChildRuns(Func<Paragraph> createOneParagraph, XmlNode parentNode, ValueOverrides textRunConfig)
    {
        foreach (XmlNode runNode in parentNode)
        {
            if (!(runNode is XmlElement))
                continue;

            var runStyle = runNode.Name;
            // The run name compared here is the same string that names the warning style
            // registered in CreateStyles.
            if (runStyle == StringTable.Resolve(1922786346))
            {
                var name = LookupCustom(textRunConfig?.Overrides, StringTable.Resolve(1922786346), this.m_Style_BigLabelWarning);
                AddTextWithHeaderLineBreak(createOneParagraph, name, runNode.InnerText);
            }
            else if (runStyle == StringTable.Resolve(1922786550))
            {
                var name = LookupCustom(textRunConfig?.Overrides, StringTable.Resolve(1922818728), this.m_Style_SmallLabel);
                AddTextWithHeaderLineBreak(createOneParagraph, name, runNode.InnerText);
            }
        }
    }

    /// <summary>
    /// Creates a paragraph in the caller's container, applies the style name, and adds the text
    /// with CR, LF and tab replaced by spaces.
    /// </summary>
    private void AddTextWithHeaderLineBreak(Func<Paragraph> createOneParagraph, string mslStyle, string text)
    {
        var paragraph = createOneParagraph();
        paragraph.Style = mslStyle;
        paragraph.AddText(MakeTagsSeparateParts(text));
    }

    /// <summary>
    /// Copies text, replacing each character found in XmlTags with one space, so the output always
    /// has the same length as the input. Example: "a\r\nb" becomes "a  b" with two spaces. An empty
    /// string yields an empty string.
    /// </summary>
    private string MakeTagsSeparateParts(string text)
    {
        // The capacity equals the input length because the output length never changes.
        var result = new StringBuilder(text.Length);
        var oldNewIndex = 0;
        for (; ;)
        {
            // Searches from just after the previous match, so consecutive control characters are
            // each replaced.
            var nextTagStart = text.IndexOfAny(XmlTags, oldNewIndex);
            if (nextTagStart != -1)
            {
                result.Append(text, oldNewIndex, nextTagStart - oldNewIndex);
                result.Append(' ');
            }
            else
            {
                // No more matches: the remaining tail is copied and the loop ends. This is the
                // only exit.
                result.Append(text, oldNewIndex, text.Length - oldNewIndex);
                break;
            }
            oldNewIndex = nextTagStart + 1;
        }
        var textWithBlanks = result.ToString();
        return textWithBlanks;
    }

    /// <summary>
    /// Builds the title section from four absolutely positioned text frames: photo and notes, a
    /// fixed note picture, the subtitle with name and date, and a second column of localized text.
    /// </summary>
    private void CreateSectionTitles(Document document)
    {
        var headerTitle = this.m_Params.Title;
        // Both strings format the same report date with two different format strings in the report
        // culture.
        var footerCenter = string.Format(this.Culture, StringTable.Resolve(1922786541), this.m_Params.ReportDate);
        var footerRight = string.Format(this.Culture, StringTable.Resolve(1922786529), this.m_Params.ReportDate);
        var section1 = CreateOneSection(document);
        section1.PageSetup.SectionStart = BreakType.BreakNextPage;
        // All frames are placed relative to the page margins, so their Left and Top values are
        // offsets inside the margin box.
        var frame1OverFiguresAlignment = section1.AddTextFrame();
        frame1OverFiguresAlignment.Height = StringTable.Resolve(1922764954);
        frame1OverFiguresAlignment.Width = StringTable.Resolve(1922786431);
        frame1OverFiguresAlignment.RelativeHorizontal = RelativeHorizontal.Margin;
        frame1OverFiguresAlignment.Left = StringTable.Resolve(1922786707);
        frame1OverFiguresAlignment.RelativeVertical = RelativeVertical.Margin;
        frame1OverFiguresAlignment.Top = StringTable.Resolve(1922786461);

        // With or without a photo, the first paragraph gets the same exact line height and space
        // after, so the notes start at the same vertical position in both cases.
        if (this.m_Params.PhotoImage != null)
        {
            var paragraph = frame1OverFiguresAlignment.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Center;
            var picture = new ImageSource2(this.m_Params.PhotoImage);
            picture.Height = StringTable.Resolve(1922786517);
            // The width is set through SetWidthUnit on the ImageSource2 wrapper, separately from
            // its Height.
            picture.SetWidthUnit((Unit)StringTable.Resolve(1922786506));
            paragraph.Add(picture);
            paragraph.Format.LineSpacing = StringTable.Resolve(1922786517);
            paragraph.Format.LineSpacingRule = LineSpacingRule.Exactly;
            paragraph.Format.SpaceAfter = StringTable.Resolve(1922786461);
        }
        else
        {
            var paragraph = frame1OverFiguresAlignment.AddParagraph();
            paragraph.Format.LineSpacing = StringTable.Resolve(1922786517);
            paragraph.Format.LineSpacingRule = LineSpacingRule.Exactly;
            paragraph.Format.SpaceAfter = StringTable.Resolve(1922786461);
        }

        // Notes are parsed as markup like the other texts, but their small-label elements are
        // redirected to the centered style for text over pictures.
        if (!string.IsNullOrEmpty(this.m_Params.Notes))
        {
            var overrides = new ValueOverrides();
            overrides.Overrides[StringTable.Resolve(1922786558)] = this.m_Style_TextForShapesOverPictures;
            AddTextWithFormatting(frame1OverFiguresAlignment, this.m_Params.Notes, overrides);
        }

        var frame2OverFiguresAlignment = section1.AddTextFrame();
        frame2OverFiguresAlignment.Height = StringTable.Resolve(1922786461);
        frame2OverFiguresAlignment.Width = StringTable.Resolve(1922786431);
        frame2OverFiguresAlignment.RelativeHorizontal = RelativeHorizontal.Margin;
        frame2OverFiguresAlignment.Left = StringTable.Resolve(1922786707);
        frame2OverFiguresAlignment.RelativeVertical = RelativeVertical.Margin;
        frame2OverFiguresAlignment.Top = StringTable.Resolve(1922787134);

        var paragraphb = frame2OverFiguresAlignment.AddParagraph();
        paragraphb.Format.Alignment = ParagraphAlignment.Center;
        // The note image comes from ReportStyles and is centered in its own frame.
        paragraphb.Add(new PictureShape(ReportStyles.ReportNote));

        var subtitleFrame = section1.AddTextFrame();
        subtitleFrame.Height = StringTable.Resolve(1922787122);
        subtitleFrame.Width = StringTable.Resolve(1922787110);
        subtitleFrame.RelativeHorizontal = RelativeHorizontal.Margin;
        subtitleFrame.Left = StringTable.Resolve(1922786707);
        subtitleFrame.RelativeVertical = RelativeVertical.Margin;
        subtitleFrame.Top = StringTable.Resolve(1922786506);

        // These local functions capture headerTitle and the formatted dates from the enclosing
        // method, and each one adds one paragraph in the normal style with its own font size.
        void AddAnnotation(TextFrame textFrame)
        {
            var paragraphFormat = textFrame.AddParagraph();
            paragraphFormat.Style = this.m_Style_Normal;
            paragraphFormat.AddText(this.Localize(() => Resources.SmallReportTitlePageCaption));
            paragraphFormat.Format.Font.Size = StringTable.Resolve(1922787099);
            paragraphFormat.Format.SpaceAfter = StringTable.Resolve(1922787088);
        }

        void AddPatientName(TextFrame textFrame)
        {
            var paragraphFormat = textFrame.AddParagraph();
            paragraphFormat.Style = this.m_Style_Normal;
            paragraphFormat.AddText(headerTitle);
            paragraphFormat.Format.Font.Size = StringTable.Resolve(1922786718);
        }

        void AddDateTime(TextFrame textFrame)
        {
            var paragraphFormat = textFrame.AddParagraph();
            paragraphFormat.Style = this.m_Style_Normal;
            paragraphFormat.AddText(footerCenter + StringTable.Resolve(1922787077) + footerRight);
            paragraphFormat.Format.Font.Size = StringTable.Resolve(1922786718);
        }

        AddAnnotation(subtitleFrame);
        AddPatientName(subtitleFrame);
        // The date line is left out when the identity is a local file name.
        if (this.m_Params.IsLocalFileName == false)
            AddDateTime(subtitleFrame);

        var textFrame1 = section1.AddTextFrame();
        textFrame1.Height = StringTable.Resolve(1922787122);
        textFrame1.Width = StringTable.Resolve(1922787110);
        textFrame1.RelativeHorizontal = RelativeHorizontal.Margin;
        textFrame1.Left = StringTable.Resolve(1922787195);
        textFrame1.RelativeVertical = RelativeVertical.Margin;
        textFrame1.Top = StringTable.Resolve(1922786506);
        // Null overrides: every element uses its default style.
        AddTextWithFormatting(textFrame1, this.Localize(() => Resources.SmallReportTitlePageText), null);
    }

    /// <summary>
    /// Adds a single footer paragraph to the first section's primary footer. A document with no
    /// sections is returned unchanged.
    /// </summary>
    private void AddFooter(Document document)
    {
        if (document.Sections.Count == 0)
            return;

        var headerTitle = this.m_Params.Title;
        var footerCenter = string.Format(this.Culture, StringTable.Resolve(1922786541), this.m_Params.ReportDate);
        var footerRight = string.Format(this.Culture, StringTable.Resolve(1922786529), this.m_Params.ReportDate);
        var paragraph = document.Sections[0].Footers.Primary.AddParagraph();
        // Title and both date strings are joined with the same separator string, in the same order
        // as on the title page.
        paragraph.AddText(headerTitle + StringTable.Resolve(1922787077) + footerCenter + StringTable.Resolve(1922787077) + footerRight);
        // The two tabs move the page field and the trailing text to the next tab stops.
        paragraph.AddTab();
        // Page and page-count fields are filled in by the renderer, so the text reads as current
        // page, a fixed string, then total pages.
        paragraph.AddPageField();
        paragraph.AddText(StringTable.Resolve(1922800526));
        paragraph.AddNumPagesField();
        paragraph.AddTab();
        paragraph.AddText(StringTable.Resolve(1922787184));
    }

    /// <summary>
    /// Builds the overview page as one three-column table. It has four bands for standing/side
    /// bend, squat and balance, and each band is a label row, a title row, a figure row, then a
    /// separator or bottom row.
    /// </summary>
    private void CreateOverviewPage(Document document)
    {
        var section = CreateOneSection(document);
        section.PageSetup.SectionStart = BreakType.BreakNextPage;
        var tablePage1 = section.AddTable();
        SetSectionPadding(tablePage1);
        tablePage1.Columns = new Columns(m_LengthSectionColumns);
        Unit heightLine = StringTable.Resolve(1922786450);
        // The squat and balance label rows are shortened by the bottom-margin height, because
        // CreateSectionRows_Generic_1_3 appends a margin row of exactly that height, so the two
        // rows together take up heightLine.
        Unit heightPictureRow = (float)heightLine - (float)m_heightBottomMargin;
        Unit heightLabelRow = StringTable.Resolve(1922787164);
        Unit heightFigureRow = StringTable.Resolve(1922787154);
        Unit heightLastRow = StringTable.Resolve(1922764965);
        Unit heightTwoPictures = StringTable.Resolve(1922786624);
        Unit lineWidth = StringTable.Resolve(1922787256);
        var lineColor = ReportStyles.LightGrayColor;

        // The first band's label rows use the label renderer's own height. No rows are added when
        // all three modes are inactive.
        CreateSectionRows_PositionAssessment_1_3(tablePage1, new[] {
            AssessmentBundle.AssessmentMode.StandStill,
            AssessmentBundle.AssessmentMode.StandStill,
            AssessmentBundle.AssessmentMode.SideBend
        });
        // Columns 0 and 1 both show the standing figures under the same alignment title, and
        // column 2 shows side bending.
        var row = tablePage1.AddRow();
        row.Height = heightLabelRow;
        var label = row.Cells[0].AddParagraph();
        label.AddText(this.Localize(() => Resources.SmallReportPostureAlignment));
        label.Style = this.m_Style_LargePageTitle;
        label = row.Cells[1].AddParagraph();
        label.AddText(this.Localize(() => Resources.SmallReportPostureAlignment));
        label.Style = this.m_Style_LargePageTitle;
        label = row.Cells[2].AddParagraph();
        label.AddText(this.Localize(() => Resources.SmallReportSideBending));
        label.Style = this.m_Style_LargePageTitle;

        row = tablePage1.AddRow();
        row.Height = heightFigureRow;
        row.VerticalAlignment = VerticalAlignment.Bottom;
        row.Format.Alignment = ParagraphAlignment.Center;
        {
            // Each figure is drawn by a custom shape that wraps a figure object built from the
            // bundle, gender and culture, and is centered in its cell at a common height.
            var largeShape = new PictureCustomShape(new StandingFrontFigure(this.m_bundle, this.m_Params.GenderValue, this.Culture));
            largeShape.Height = heightTwoPictures;
            var cell = row.Cells[0].AddParagraph();
            cell.Format.Alignment = ParagraphAlignment.Center;
            cell.Add(largeShape);
        }
        {
            var largeShape = new PictureCustomShape(new StandingSideFigure(this.m_bundle, this.m_Params.GenderValue, this.Culture));
            largeShape.Height = heightTwoPictures;
            var cell = row.Cells[1].AddParagraph();
            cell.Format.Alignment = ParagraphAlignment.Center;
            cell.Add(largeShape);
        }
        {
            var largeShape = new PictureCustomShape(new SideBendFigure(this.m_bundle, this.m_Params.GenderValue, this.Culture));
            largeShape.Height = heightTwoPictures;
            var paragraph = row.Cells[2].AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Center;
            paragraph.Add(largeShape);
        }

        // Only the middle cell gets text: the height-loss percentage with one decimal, in the
        // style with space above. The row's bottom border draws the separator line.
        row = tablePage1.AddRow();
        var paragraphSpacingAboveLine = row.Cells[1].AddParagraph();
        var heightLoss = this.Localize(() => Resources.HeightLoss);
        var value = NumberFormatting.FormatPercent(this.m_bundle.GetStandStill().GetStandingHeight().Value, 1, this.Culture);
        paragraphSpacingAboveLine.AddText(string.Format(StringTable.Resolve(1922802939), heightLoss, value));
        paragraphSpacingAboveLine.Style = this.m_Style_PatientName;
        row.Height = heightLine;
        row.Borders.Bottom.Width = lineWidth;
        row.Borders.Bottom.Color = lineColor;
        row.Borders.Bottom.Visible = true;

        // Right, both legs and left modes map to columns 0, 1 and 2, matching the titles and
        // figures below.
        CreateSectionRows_Generic_1_3(tablePage1, new[] {
            AssessmentBundle.AssessmentMode.SquatRight,
            AssessmentBundle.AssessmentMode.SquatTwoLegs,
            AssessmentBundle.AssessmentMode.SquatLeft
        }, heightPictureRow);
        row = tablePage1.AddRow();
        row.Height = heightLabelRow;
        label = row.Cells[0].AddParagraph();
        label.AddText(this.Localize(() => Resources.SmallReportSquatRight));
        label.Style = this.m_Style_LargePageTitle;
        label = row.Cells[1].AddParagraph();
        label.AddText(this.Localize(() => Resources.SmallReportSquat));
        label.Style = this.m_Style_LargePageTitle;
        label = row.Cells[2].AddParagraph();
        label.AddText(this.Localize(() => Resources.SmallReportSquatLeft));
        label.Style = this.m_Style_LargePageTitle;

        row = tablePage1.AddRow();
        row.Height = heightFigureRow;
        row.VerticalAlignment = VerticalAlignment.Bottom;
        {
            var largeShape = new PictureCustomShape(new SquatRightFigure(this.m_bundle, this.m_Params.GenderValue, this.Culture));
            largeShape.Height = heightTwoPictures;
            // Here the helper also sets the paragraph font size; the first band adds its shapes
            // without it.
            SetupShapeInTableCell(row.Cells[0], largeShape);
        }
        {
            var largeShape = new PictureCustomShape(new SquatFigure(this.m_bundle, this.m_Params.GenderValue, this.Culture));
            largeShape.Height = heightTwoPictures;
            SetupShapeInTableCell(row.Cells[1], largeShape);
        }
        {
            var largeShape = new PictureCustomShape(new SquatLeftFigure(this.m_bundle, this.m_Params.GenderValue, this.Culture));
            largeShape.Height = heightTwoPictures;
            SetupShapeInTableCell(row.Cells[2], largeShape);
        }

        // An empty row whose bottom border ends the squat band.
        row = tablePage1.AddRow();
        row.Height = heightLine;
        row.Borders.Bottom.Width = lineWidth;
        row.Borders.Bottom.Color = lineColor;
        row.Borders.Bottom.Visible = true;

        CreateSectionRows_Generic_1_3(tablePage1, new[] {
            AssessmentBundle.AssessmentMode.BalanceRight,
            AssessmentBundle.AssessmentMode.BalanceTwoLegs,
            AssessmentBundle.AssessmentMode.BalanceLeft
        }, heightPictureRow);
        row = tablePage1.AddRow();
        row.Height = heightLabelRow;
        label = row.Cells[0].AddParagraph();
        label.AddText(this.Localize(() => Resources.SmallReportBalanceRight));
        label.Style = this.m_Style_LargePageTitle;
        label = row.Cells[1].AddParagraph();
        label.AddText(this.Localize(() => Resources.SmallReportBalance));
        label.Style = this.m_Style_LargePageTitle;
        label = row.Cells[2].AddParagraph();
        label.AddText(this.Localize(() => Resources.SmallReportBalanceLeft));
        label.Style = this.m_Style_LargePageTitle;

        row = tablePage1.AddRow();
        row.Height = heightLastRow;
        row.VerticalAlignment = VerticalAlignment.Bottom;
        // The balance figures are sized by width instead of height: narrower side figures and a
        // wider center figure, each fitting inside its column.
        var figure1 = new BalanceRightFigure(this.m_bundle, this.Culture);
        var largeShape1 = new PictureCustomShape(figure1);
        largeShape1.SetWidthUnit(m_widthSideFigures);

        var figure2 = new BalanceBothLegsFigure(this.m_bundle, this.Culture);
        var largeShape2 = new PictureCustomShape(figure2);
        largeShape2.SetWidthUnit(m_widthCenterFigure);

        var figure3 = new BalanceLeftFigure(this.m_bundle, this.Culture);
        var largeShape3 = new PictureCustomShape(figure3);
        largeShape3.SetWidthUnit(m_widthSideFigures);

        // Aligns the three balance figures vertically by cropping, before they are placed in their
        // cells.
        CommitSimilarSizes(new PlotSeriesBase[] { figure1, figure2, figure3 },
            new[] { largeShape1, largeShape2, largeShape3 });

        SetupShapeInTableCell(row.Cells[0], largeShape1);
        SetupShapeInTableCell(row.Cells[1], largeShape2);
        SetupShapeInTableCell(row.Cells[2], largeShape3);
    }

    /// <summary>
    /// Overload for callers that do not need the number of rows added.
    /// </summary>
    private void CreateSectionRows_PositionAssessment_1_3(Table tablePage1, IReadOnlyList<AssessmentBundle.AssessmentMode> pingPositions)
    {
        CreateSectionRows_PositionAssessment_1_3(tablePage1, pingPositions, out _);
    }

    /// <summary>
    /// Adds the label rows for a band only if at least one of the modes is active. verticalMargin
    /// returns the number of rows added, which callers use as the index of the next row: 0 when all
    /// modes are inactive, otherwise 2.
    /// </summary>
    private void CreateSectionRows_PositionAssessment_1_3(Table tablePage1, IReadOnlyList<AssessmentBundle.AssessmentMode> pingPositions, out int verticalMargin)
    {
        if (pingPositions.All(IsPositionInactive))
        {
            verticalMargin = 0;
            return;
        }

        ((IPageLayout)new ExerciseLabelRenderer(this.Culture)).GetMargins(out _, out var unitHeight);
        // The row height is taken from the exercise label renderer's own layout height, converted
        // through points.
        CreateSectionRows_Generic_1_3(tablePage1, pingPositions, Unit.FromPoint(unitHeight.Point), out verticalMargin);
    }

    private void CreateSectionRows_Generic_1_3(Table tablePage1, IReadOnlyList<AssessmentBundle.AssessmentMode> pingPositions, Unit rowHeight)
    {
        CreateSectionRows_Generic_1_3(tablePage1, pingPositions, rowHeight, out _);
    }

    /// <summary>
    /// Adds a bottom-aligned row with an exercise label in cell i for each active mode, then an
    /// exact-height margin row. pingPositions must not have more entries than the table has
    /// columns, since cell i is indexed directly.
    /// </summary>
    private void CreateSectionRows_Generic_1_3(Table tablePage1, IReadOnlyList<AssessmentBundle.AssessmentMode> pingPositions, Unit rowHeight, out int heightHeader)
    {
        var row = tablePage1.AddRow();
        row.Height = rowHeight;
        row.VerticalAlignment = VerticalAlignment.Bottom;
        for (var i = 0; i < pingPositions.Count; i++)
        {
            if (this.m_bundle.IsModeActive(pingPositions[i]))
                SetupShapeInTableCell(row.Cells[i], new PictureCustomShape(new ExerciseLabelRenderer(this.Culture)));
        }
        AdjustRowHeightForSection(tablePage1, m_heightBottomMargin);
        // Always 2, the label row plus the margin row added here.
        heightHeader = 2;
    }

    /// <summary>
    /// The exact height rule keeps the row at heightSum instead of letting it grow to fit its empty
    /// paragraph.
    /// </summary>
    private static Row AdjustRowHeightForSection(Table tablePage1, Unit heightSum)
    {
        var row = tablePage1.AddRow(); // bottom margin
        row.Height = heightSum;
        row.HeightRule = RowHeightRule.Exactly;
        return row;
    }

    /// <summary>
    /// Adds a centered paragraph holding the shape, with a font size from the string table applied
    /// to that paragraph.
    /// </summary>
    private static void SetupShapeInTableCell(Cell cell, PictureCustomShape shape)
    {
        var paragraph = cell.AddParagraph();
        paragraph.Format.Alignment = ParagraphAlignment.Center;
        paragraph.Format.Font.Size = StringTable.Resolve(1922787246);
        paragraph.Add(shape);
    }

    /// <summary>
    /// Alignment page: the standing front and side figures, with the height-loss text on the
    /// separator row below them.
    /// </summary>
    private void CreatePageAlignment1And2(Document document)
    {
        // r is the figure row and r1 is the separator row, both as computed in
        // CreateDocumentSingleSection. Only this callback writes into r1.
        void CrateBigAlignmentRows(Table table, int r, int r1)
        {
            var row = table.Rows[r];
            var shape1 = new PictureCustomShape(new StandingFrontFigure(this.m_bundle, this.m_Params.GenderValue, this.Culture));
            shape1.Height = m_heightOfTableShapes_1_3;
            var paragraph1 = row.Cells[0].AddParagraph();
            paragraph1.Format.Alignment = ParagraphAlignment.Center;
            paragraph1.Add(shape1);
            var shape2 = new PictureCustomShape(new StandingSideFigure(this.m_bundle, this.m_Params.GenderValue, this.Culture));
            shape2.Height = m_heightOfTableShapes_1_3;
            var paragraph2 = row.Cells[1].AddParagraph();
            paragraph2.Format.Alignment = ParagraphAlignment.Center;
            paragraph2.Add(shape2);
            var paragraphSpacingAboveLine = table.Rows[r1].Cells[1].AddParagraph();
            var heightLoss = this.Localize(() => Resources.HeightLoss);
            var value = NumberFormatting.FormatPercent(this.m_bundle.GetStandStill().GetStandingHeight().Value, 1, this.Culture);
            paragraphSpacingAboveLine.AddText(string.Format(StringTable.Resolve(1922802939), heightLoss, value));
            paragraphSpacingAboveLine.Style = this.m_Style_PatientName;
        }

        // The mode list has two elements, both the enum's default value, so whether label rows are
        // added depends on IsModeActive for that value.
        CreateDocumentSingleSection(document, this.Localize(() => Resources.SmallReportAlignmentPageCaption),
            new AssessmentBundle.AssessmentMode[2],
            CrateBigAlignmentRows, ConfigureStatusAlignment1,
            textFrame => AddTextWithFormatting(textFrame, this.Localize(() => Resources.SmallReportAlignmentPageCol2), null));
    }

    /// <summary>
    /// Side-bend page: one figure in the first column and label rows only if the side-bend mode is
    /// active.
    /// </summary>
    private void CreatePageSideBend1And2(Document document)
    {
        void CreateBigAlignmentSideBendRows(Table table, int r, int r1)
        {
            var row = table.Rows[r];
            var shape1X = new PictureCustomShape(new SideBendFigure(
                this.m_bundle, this.m_Params.GenderValue, this.Culture));
            shape1X.Height = m_heightOfTableShapes_1_3;
            var paragraph = row.Cells[0].AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Center;
            paragraph.Add(shape1X);
        }

        CreateDocumentSingleSection(document, this.Localize(() => Resources.SmallReportSideBendPageCaption),
            new[] { AssessmentBundle.AssessmentMode.SideBend },
            CreateBigAlignmentSideBendRows, ConfigureStatusSideBend1,
            textFrame => AddTextWithFormatting(textFrame, this.Localize(() => Resources.SmallReportSideBendPageCol2), null));
    }

    /// <summary>
    /// Crops shapes so that the figures' reference lines, each at GetRelativeY of its height, line
    /// up and the total extent is shared. Example: heights 100, 120 and 100 with relativeY 0.5 give
    /// tops 50, 60, 50, so maxTop is 60 and crops are -10, 0 and -10, the same for bottoms.
    /// </summary>
    private void CommitSimilarSizes(PlotSeriesBase[] sizes, PictureCustomShape[] shapes)
    {
        // sizes just for height calculation, shapes actually changed
        var offsetsTop = new double[sizes.Length];
        var offsetsBottom = new double[sizes.Length];
        var scale = new double[sizes.Length];
        // With empty arrays both loops do nothing; otherwise the first figure always replaces the
        // MinValue start.
        var maxTop = double.MinValue;
        var maxBottom = double.MinValue;
        for (var i = 0; i < sizes.Length; ++i)
        {
            var relativeY = sizes[i].GetRelativeY();
            sizes[i].GetMargins(out var width, out var height);
            var factor = 1.0;
            var widthUnit = shapes[i].GetWidthUnit();
            // If the shape has a width and the figure is wider than that, its height is scaled by
            // the same factor. For example, a 200-point figure in a 100-point width gets factor
            // 0.5.
            if (widthUnit.HasValue && width.Point > widthUnit.Value.Point)
            {
                factor = widthUnit.Value.Point / (double)width;
                height = (double)height * factor;
            }
            scale[i] = factor;
            // Top is the part above the reference line, and bottom is the rest of the (scaled)
            // height.
            var top = (double)height * relativeY;
            offsetsTop[i] = top;
            var bottom = (double)height - top;
            offsetsBottom[i] = bottom;
            if (maxTop < top)
                maxTop = top;
            if (maxBottom < bottom)
                maxBottom = bottom;
        }

        for (var i = 0; i < sizes.Length; ++i)
        {
            // Each crop is the offset minus the maximum, so it is zero for the tallest part and
            // negative otherwise. Dividing by scale turns the difference back into the figure's
            // unscaled units.
            shapes[i].SetPictureFormat(new PictureFormat
            {
                CropTop = (offsetsTop[i] - maxTop) / scale[i],
                CropBottom = (offsetsBottom[i] - maxBottom) / scale[i]
            });
        }
    }

    /// <summary>
    /// Lays out one figure page: a caption, a frame holding a three-column table of label rows, a
    /// figure row and a separator row, then two text columns below. createBigAlignmentRows fills
    /// the figure row, comment fills column 1 and ConfigureStatus2 fills column 2.
    /// </summary>
    private void CreateDocumentSingleSection(Document document, string caption, IReadOnlyList<AssessmentBundle.AssessmentMode> pingPositions, Action<Table, int, int> createBigAlignmentRows, Action<TextFrame> comment, Action<TextFrame> ConfigureStatus2)
    {
        var section0 = CreateOneSection(document);
        section0.PageSetup.SectionStart = BreakType.BreakNextPage;
        var paragraph = section0.AddParagraph();
        paragraph.Style = this.m_Style_PageSectionCaption;
        paragraph.AddText(caption);
        // The table sits inside a margin-relative frame, so its position does not depend on the
        // caption's height.
        var frame = section0.AddTextFrame();
        frame.Width = StringTable.Resolve(1922786431);
        frame.Height = StringTable.Resolve(1922787110);
        frame.RelativeHorizontal = RelativeHorizontal.Margin;
        frame.Left = ShapePosition.Left;
        frame.RelativeVertical = RelativeVertical.Margin;
        frame.Top = StringTable.Resolve(1922787233);

        var tablePage1 = frame.AddTable();
        SetSectionPadding(tablePage1);
        tablePage1.Columns = new Columns(m_LengthSectionColumns);
        var tableRows = tablePage1.Rows;
        Unit heightLine = StringTable.Resolve(1922787222);
        Unit heightTwoPictures = StringTable.Resolve(1922787212);
        Unit lineWidth = StringTable.Resolve(1922787256);
        var lineColor = ReportStyles.LightGrayColor;
        CreateSectionRows_PositionAssessment_1_3(tablePage1, pingPositions,
            out var verticalHeightWithoutSideBend);
        // The figure row and separator row are appended right after the label rows. Their indices
        // are 2 and 3 when label rows exist and 0 and 1 when none were added.
        var rowIndexFigures = verticalHeightWithoutSideBend;
        var rowIndexBelowFigures = 1 + verticalHeightWithoutSideBend;

        // The figure row is created empty here and filled by the callback afterwards, which looks
        // it up by index.
        var row = tableRows.AddRow();
        row.Height = heightTwoPictures;
        row.VerticalAlignment = VerticalAlignment.Center;
        row.Format.Alignment = ParagraphAlignment.Center;

        row = tableRows.AddRow();
        row.Height = heightLine;
        row.Borders.Bottom.Width = lineWidth;
        row.Borders.Bottom.Color = lineColor;
        row.Borders.Bottom.Visible = true;

        // The callback runs only after both rows exist, because it indexes table.Rows directly.
        createBigAlignmentRows(tablePage1, rowIndexFigures, rowIndexBelowFigures);

        // column 1
        var textFrame1 = section0.AddTextFrame();
        // Both text columns share width, height and top, and differ only in their left offset.
        textFrame1.Width = StringTable.Resolve(1922787201);
        textFrame1.Height = StringTable.Resolve(1922786506);
        textFrame1.RelativeHorizontal = RelativeHorizontal.Margin;
        textFrame1.Left = StringTable.Resolve(1922786707);
        textFrame1.RelativeVertical = RelativeVertical.Margin;
        textFrame1.Top = StringTable.Resolve(1922787318);
        comment(textFrame1);

        // column 2
        var textFrame2 = section0.AddTextFrame();
        textFrame2.Width = StringTable.Resolve(1922787201);
        textFrame2.Height = StringTable.Resolve(1922786506);
        textFrame2.RelativeHorizontal = RelativeHorizontal.Margin;
        textFrame2.Left = StringTable.Resolve(1922787306);
        textFrame2.RelativeVertical = RelativeVertical.Margin;
        textFrame2.Top = StringTable.Resolve(1922787318);
        ConfigureStatus2(textFrame2);
    }

    /// <summary>
    /// Used as a predicate with All to check whether every mode in a band is inactive.
    /// </summary>
    private bool IsPositionInactive(AssessmentBundle.AssessmentMode position)
    {
        return !this.m_bundle.IsModeActive(position);
    }

    /// <summary>
    /// Column 1 callback for the alignment page, with no style overrides.
    /// </summary>
    private void ConfigureStatusAlignment1(TextFrame headerFrame0)
    {
        AddTextWithFormatting(headerFrame0, this.Localize(() => Resources.SmallReportAlignmentPageCol1), null);
    }

    private void ConfigureStatusSideBend1(TextFrame headerFrame0)
    {
        AddTextWithFormatting(headerFrame0, this.Localize(() => Resources.SmallReportSideBendPageCol1), null);
    }

    /// <summary>
    /// Squat page: one figure per column, right/both/left, with label rows only when at least one
    /// squat mode is active.
    /// </summary>
    private void CreatePageSquat1And2(Document document)
    {
        CreateDocumentSingleSection(document, this.Localize(() => Resources.SmallReportSquatPageCaption),
            new[] { AssessmentBundle.AssessmentMode.SquatRight, AssessmentBundle.AssessmentMode.SquatTwoLegs, AssessmentBundle.AssessmentMode.SquatLeft },
            CreateBigSquatRows, ConfigureStatusSquat1, ConfigureStatusSquat2);
    }

    /// <summary>
    /// Balance page, built the same way as the squat page but with the balance figures and texts.
    /// </summary>
    private void CreatePageBalance1And2(Document document)
    {
        CreateDocumentSingleSection(document, this.Localize(() => Resources.SmallReportBalancePageCaption),
            new[] { AssessmentBundle.AssessmentMode.BalanceRight, AssessmentBundle.AssessmentMode.BalanceTwoLegs, AssessmentBundle.AssessmentMode.BalanceLeft },
            CreateBigBalanceRows, ConfigureStatusBalance1, ConfigureStatusBalance2);
    }

    /// <summary>
    /// Places the three squat figures in the figure row at the common table height; r1 is not used.
    /// </summary>
    private void CreateBigSquatRows(Table table, int r, int r1)
    {
        var row = table.Rows[r];
        var shape1X = new PictureCustomShape(new SquatRightFigure(this.m_bundle, this.m_Params.GenderValue, this.Culture));
        shape1X.Height = m_heightOfTableShapes_1_3;
        SetupShapeInTableCell(row.Cells[0], shape1X);
        var shape2X = new PictureCustomShape(new SquatFigure(this.m_bundle, this.m_Params.GenderValue, this.Culture));
        shape2X.Height = m_heightOfTableShapes_1_3;
        SetupShapeInTableCell(row.Cells[1], shape2X);
        var shape3X = new PictureCustomShape(new SquatLeftFigure(this.m_bundle, this.m_Params.GenderValue, this.Culture));
        shape3X.Height = m_heightOfTableShapes_1_3;
        SetupShapeInTableCell(row.Cells[2], shape3X);
    }

    private void ConfigureStatusSquat1(TextFrame headerFrame0)
    {
        AddTextWithFormatting(headerFrame0, this.Localize(() => Resources.SmallReportSquatPageCol1), null);
    }

    private void ConfigureStatusSquat2(TextFrame headerFrame0)
    {
        AddTextWithFormatting(headerFrame0, this.Localize(() => Resources.SmallReportSquatPageCol2), null);
    }

    /// <summary>
    /// Sizes the balance figures by width and aligns them with CommitSimilarSizes before placing
    /// them, the same way the overview page does.
    /// </summary>
    private void CreateBigBalanceRows(Table table, int r, int r1)
    {
        var largeShape1 = new BalanceRightFigure(this.m_bundle, this.Culture);
        var largeShape1X = new PictureCustomShape(largeShape1);
        largeShape1X.SetWidthUnit(m_widthSideFigures);
        var largeShape2 = new BalanceBothLegsFigure(this.m_bundle, this.Culture);
        var largeShape2X = new PictureCustomShape(largeShape2);
        largeShape2X.SetWidthUnit(m_widthCenterFigure);
        var largeShape3 = new BalanceLeftFigure(this.m_bundle, this.Culture);
        var largeShape3X = new PictureCustomShape(largeShape3);
        largeShape3X.SetWidthUnit(m_widthSideFigures);
        CommitSimilarSizes(
            new PlotSeriesBase[] { largeShape1, largeShape2, largeShape3 },
            new[] { largeShape1X, largeShape2X, largeShape3X });
        // Shapes are cropped before they are added to the cells.
        var row = table.Rows[r];
        SetupShapeInTableCell(row.Cells[0], largeShape1X);
        SetupShapeInTableCell(row.Cells[1], largeShape2X);
        SetupShapeInTableCell(row.Cells[2], largeShape3X);
    }

    private void ConfigureStatusBalance1(TextFrame headerFrame0)
    {
        AddTextWithFormatting(headerFrame0, this.Localize(() => Resources.SmallReportBalancePageCol1), null);
    }

    private void ConfigureStatusBalance2(TextFrame headerFrame0)
    {
        AddTextWithFormatting(headerFrame0, this.Localize(() => Resources.SmallReportBalancePageCol2), null);
    }

    #endregion // Document Creation

    #region Auxiliary Types

    /// <summary>
    /// Maps a markup element name to the style name that should replace that element's default
    /// style.
    /// </summary>
    private sealed class ValueOverrides
    {
        public Dictionary<string, string> Overrides = new Dictionary<string, string>();
    }

    /// <summary>
    /// Header values gathered once by GetParamsWithDefaults and read by the title page, footer and
    /// figures.
    /// </summary>
    private sealed class ReportHeader
    {
        /// <summary>
        /// True only when the resolved identity's kind is a local file name; it hides the date line
        /// on the title page.
        /// </summary>
        public bool IsLocalFileName;
        public string Title;
        public DateTime ReportDate;
        public Gender GenderValue;
        public System.Windows.Media.Imaging.BitmapSource PhotoImage;
        public string Notes;
    }

    #endregion // Auxiliary Types

    #region Micellaneous and Adopted Code

    /// <summary>
    /// Assessment data passed to every figure object and queried for active modes and height loss.
    /// </summary>
    private readonly AssessmentBundle m_bundle;
    private readonly Record m_Record;
    private readonly PersonPhoto m_ReportParams;
    private readonly string m_UserDataDirectory;
    /// <summary>
    /// Footerless template; renderers work on clones of it.
    /// </summary>
    private readonly Document m_Document;
    private readonly DocumentRenderer m_Renderer;
    /// <summary>
    /// One entry per page of the footerless render, indexed from 0.
    /// </summary>
    private readonly PageRenderer[] m_ItemRenderers;
    /// <summary>
    /// Null until GetParamsWithDefaults runs inside CreateDocument.
    /// </summary>
    private ReportHeader m_Params;
    /// <summary>
    /// Style names, set only in CreateStyles and read by every content step after it.
    /// </summary>
    private string m_Style_Normal;
    private string m_Style_SmallLabel;
    private string m_Style_PageSectionCaption;
    private string m_Style_BigLabel;
    private string m_Style_BigLabelWarning;
    private string m_Style_LargePageTitle;
    private string m_Style_PatientName;
    private string m_Style_TextForShapesOverPictures;
    /// <summary>
    /// Instance initializer, so it is set before CreateStyles uses it for the footer-frame style.
    /// </summary>
    private Unit m_lineHeightInMm = StringTable.Resolve(1922786560);
    private string m_Style_FooterFrame;
    /// <summary>
    /// Characters replaced by spaces in MakeTagsSeparateParts.
    /// </summary>
    private static char[] XmlTags;
    private static readonly Unit[] m_LengthSectionColumns;
    private static readonly Unit m_widthSideFigures;
    private static readonly Unit m_widthCenterFigure;
    private static readonly Unit m_heightBottomMargin;
    private static readonly Unit m_heightOfTableShapes_1_3;

    /// <summary>
    /// The three figure columns fill the 16 cm between the default 2.5 cm margins of A4.
    /// </summary>
    static PostureReportBuilder2()
    {
        // Carriage return, line feed and tab.
        XmlTags = new[] { '\r', '\n', '\t' };
        // The wider middle column holds the wider center figure.
        m_LengthSectionColumns = new Unit[] { "5cm", "6cm", "5cm" };
        // Side figures at 4.5 cm fit inside the 5 cm outer columns, and the 5.5 cm center figure
        // fits inside the 6 cm middle column.
        m_widthSideFigures = "4.5cm";
        m_widthCenterFigure = "5.5cm";
        // Height of every exact margin row, and also subtracted from the overview's label-row
        // height.
        m_heightBottomMargin = "0.3cm";
        // Common height of the standing, side-bend and squat figures on the figure pages.
        m_heightOfTableShapes_1_3 = "8cm";
    }

    #endregion // Micellaneous and Adopted Code
}

/*
 * Base for separated-text reports built from a captured record and its assessment. WriteToFile
 * opens the target file and runs WriteHeader, WriteDetails and the subclass's WriteBody in that
 * order on one writer. Sections are written as [name] lines and fields as tag, colon, separator,
 * value, one per line, with a blank line closing the header and details sections. Numbers, dates,
 * booleans and enum names become text through the Culture property, English by default, and null
 * optional values become empty strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Gallabex.Capture.BodyTracking;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment;
using Gallabex.BaseDataTypes;

/// <summary>
/// Basisklasse für alle CSV-Exporte des Check-me-Datensatzes.
/// </summary>
internal abstract class ReportWriterBase
{
    protected readonly Record       CapturedRecord;
    protected readonly AssessmentBundle Assessment;
    protected readonly string       ReportTitle;

    /// <summary>
    /// Passed to FormatForTitle on the subject identity in WriteDetails; false unless
    /// SetFormatForTitle changes it.
    /// </summary>
    private bool                    mTitleRow = false;
    private CultureInfo             mCulture = CultureExtensions.ToCultureInfo(Language.English);
	/// <summary>
	/// With Encoding.UTF8, StreamWriter writes a byte order mark at the start of the file.
	/// </summary>
	private Encoding				mEncoding = Encoding.UTF8;
	/// <summary>
	/// Used between tag and value in WriteField and between vector components, so changing it
	/// changes both.
	/// </summary>
	private char					mDelimiter = '\t';

    protected ReportWriterBase(Record data, AssessmentBundle dataAssessment, string applicationName)
    {
        CapturedRecord  = data;
        Assessment      = dataAssessment;
        ReportTitle     = applicationName;
    }

    /// <summary>
	/// Die in den Exports zu verwendende kulturabhängige Kodierung für Zahlen etc..
	/// </summary>
    /// <remarks>
    /// Standard ist Englisch, wünscht man eine Sprache aus dem System zu verwenden, so
    /// setzt man diese hier als Parameter.
    /// </remarks>
	public CultureInfo Culture
	{
		get { return mCulture; }
		set { mCulture = value; }
	}

	/// <summary>
	/// Die in den Exports zu verwendende Kodierung für den Zeichensatz.
	/// </summary>
	public Encoding GetEncoding()
	{
		return mEncoding;
	}

	public void SetEncoding(Encoding value)
	{
		mEncoding = value;
	}

	/// <summary>
	/// Trennzeichen für die einzelnen Spalten.
	/// </summary>
	public char GetSeparator()
	{
		return mDelimiter;
	}

	public void SetSeparator(char value)
	{
		mDelimiter = value;
	}

	public bool GetFormatForTitle()
	{
		return mTitleRow;
	}

	public void SetFormatForTitle(bool value)
	{
		mTitleRow = value;
	}

	/// <summary>
	/// Einstiegspunkt zum Export der Datensätze in die CSV-Datei.
	/// </summary>
    /// <param name="fileName">Zielpfad inklusive Dateiname, der für csv verwendet werden soll.</param>
	public virtual void WriteToFile(string fileName)
	{
        // Append is false, so an existing file is replaced; the encoding must be set before this
        // call to take effect.
        StreamWriter sw = new StreamWriter(fileName, false, GetEncoding());

        try
        {
            WriteHeader(sw);
            WriteDetails(sw);
            WriteBody(sw);
        }
        finally
        {
            // Disposing flushes buffered text and closes the file even when a section throws, and
            // the exception still propagates to the caller.
            sw.Dispose();
        }
    }

    protected virtual void WriteHeader(TextWriter writer)
    {
        WriteSection(writer, CmdStrings.CsvHeaderSectionGeneral);
        this.WriteField(writer, CmdStrings.CsvHeaderApplicationVersion,
            FormatVersion(System.Reflection.Assembly.GetEntryAssembly().GetName().Version));
        // DateTimeOffset.Now stamps the export with the local time of writing, not the time of
        // capture.
        this.WriteField(writer, CmdStrings.CsvHeaderExportDate, FormatDateTime(DateTimeOffset.Now));
        this.WriteField(writer, CmdStrings.CsvHeaderOrgUnit, this.ReportTitle);
        writer.WriteLine();
    }

    protected virtual void WriteDetails(TextWriter writer)
    {
        WriteSection(writer, CmdStrings.CsvHeaderSectionRecordAndPerson);
        this.WriteField(writer, CmdStrings.CsvHeaderTimestampRecord, FormatDateTime(this.CapturedRecord.GetCapturedAt()));
        this.WriteField(writer, CmdStrings.CsvHeaderDataVersion, FormatDateTime(this.CapturedRecord.GetCapturedAt()));
        this.WriteField(writer, CmdStrings.CsvHeaderRecordGUID, this.CapturedRecord.GetSubject().GetIdentity().FormatForTitle(this.GetFormatForTitle()));
        this.WriteField(writer, CmdStrings.CsvHeaderUsername, FormatEnum(this.CapturedRecord.GetSubject().GetGender()));
        this.WriteField(writer, CmdStrings.CsvHeaderPseudonym, FormatNullableBool(this.CapturedRecord.GetSubject().GetAge()));
        this.WriteField(writer, CmdStrings.CsvHeaderGuid, FormatNullableBool(this.CapturedRecord.GetSubject().GetHeight()));
        this.WriteField(writer, CmdStrings.CsvHeaderTestpersonId, FormatEnum(this.CapturedRecord.GetSubject().GetLanguage()));
        this.WriteField(writer, CmdStrings.CsvHeaderTestpersonWeight, FormatNullableBool(this.CapturedRecord.GetSubject().GetWeight()));
        // Cast<Enum> exposes the languages as Enum values so each goes through FormatEnum, joined
        // by single spaces.
        this.WriteField(writer, CmdStrings.CsvHeaderLanguageId, FormatEnumList(this.CapturedRecord.GetSubject().GetLanguages().Cast<Enum>()));
        this.WriteField(writer, CmdStrings.CsvHeaderApplicationLanguages, FormatNullableRounded(this.Assessment.GetMotionMetric()));
        writer.WriteLine();
    }

    protected abstract void WriteBody(TextWriter writer);

    #region write functions

	protected static void WriteSection(TextWriter writer, string s)
	{
		writer.Write('[');
		writer.Write(s); // section header
		writer.WriteLine(']');
	}
    
    protected void WriteField(TextWriter writer, string tag, string value)
    {
        writer.Write(tag);
        writer.Write(':');
        writer.Write(GetSeparator());
        // With the default tab, tag Foo and value 3 produce the line Foo:, a tab, then 3.
        writer.WriteLine(value);
    }

    #endregion

    #region string conversion methods

    protected string FormatVersion(Version v)
    {
        return v.ToString();
    }

    protected string FormatDateTime(DateTimeOffset o)
    {
        // A fixed pattern with a 24-hour clock and no offset, used regardless of the culture's own
        // date patterns.
        return o.ToString(@"yyyy-MM-dd HH:mm:ss", Culture);
    }

    protected string FormatInt(int i)
    {
        return i.ToString(Culture);
    }

    protected string FormatNullableBool(int? v)
    {
        // Every FormatNullableBool overload returns an empty string for null and otherwise defers
        // to the matching non-null formatter.
        return v.HasValue ? FormatInt(v.Value) : String.Empty;
    }

    protected string FormatFloat(float f)
    {
        return f.ToString(@"0.0", Culture);
    }

    protected string FormatNullableBool(float? v)
    {
        return v.HasValue ? FormatFloat(v.Value) : String.Empty;
    }

    protected string FormatDouble(double value)
    {
        return value.ToString(@"0.0", Culture);
    }

    protected string FormatRounded(double value)
    {
        // Rounds to three places first, then prints one decimal: 3.14159 becomes 3.142, printed as
        // 3.1 with the culture's decimal mark.
        return Math.Round(value, 3).ToString(@"0.0", Culture);
    }

    protected string FormatNullableBool(double? v)
    {
        return v.HasValue ? FormatDouble(v.Value) : String.Empty;
    }

    protected string FormatNullableRounded(double? v)
    {
        return v.HasValue ? FormatRounded(v.Value) : String.Empty;
    }

    protected string FormatBool(bool b)
    {
        return b.ToString(Culture);
    }

    protected string FormatNullableBool(bool? v)
    {
        return v.HasValue ? FormatBool(v.Value) : String.Empty;
    }

    protected string FormatEnum(Enum e)
    {
        return EnumHelper.GetEnumDisplayName(e, Culture);
    }

    protected string FormatEnumList(IEnumerable<Enum> e)
    {
        if (e == null) { return String.Empty; }
        return String.Join(@" ", e.Select(FormatEnumItem));
    }

    protected string FormatVector3(Vector32 v)
    {
        // Components are joined with the column separator, so a vector fills three adjacent
        // columns.
        string d = new String(GetSeparator(), 1);
        String[] comp = new String[3];
        comp[0] = FormatRounded(v.X);
        comp[1] = FormatRounded(v.Y);
        comp[2] = FormatRounded(v.Z);

        return String.Join(d, comp);
    }

    protected string FormatVector4(PlaneEquation v)
    {
        // Same as FormatVector3 with a fourth component W, filling four columns.
        string d = new String(GetSeparator(), 1);
        String[] comp = new String[4];
        comp[0] = FormatRounded(v.X);
        comp[1] = FormatRounded(v.Y);
        comp[2] = FormatRounded(v.Z);
        comp[3] = FormatRounded(v.W);

        return String.Join(d, comp);
    }

    protected static int ToMilliseconds(TimeSpan t)
    {
        // Rounds total milliseconds to the nearest int; 2.5 ms gives 2 under Math.Round's default
        // to-even rule.
        return (int)Math.Round(t.TotalMilliseconds);
    }

    protected static bool IsWithinBounds(int from, FrameRange range)
    {
        // The range is half-open: with StartFrame 10 and EndFrame 20, frames 10 to 19 are inside
        // and 20 is not.
        if (range.StartFrame > from) { return false; }
        return from < range.EndFrame;
    }

    protected static bool ContainsMatch(int from, ExerciseReportBase report)
    {
        // True when the frame lies in the range held by any of the report's typed records; an
        // empty set gives false.
        return report.GetTypedRecords().Any(range => IsWithinBounds(from, range.Value));
    }

    private string FormatEnumItem(Enum value)
    {
        return FormatEnum(value);
    }
    #endregion
}

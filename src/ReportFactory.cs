/*
 * Runs the whole posture analysis for one record as soon as the factory is constructed, then wraps
 * the results in report documents on demand. The constructor formats the subject's title, runs the
 * capture processor and executes the assessment bundle, checking the cancellation token between
 * those steps. Each Create method afterwards only passes the shared bundle, record and title to
 * page builders, in the given culture or else the constructor's.
 */
using System;
using System.Collections.Generic;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment;
using Gallabex.Reports;

/// <summary>
/// Builds the reports of a record consisting of digitized posture analysis data.
/// </summary>
public sealed class ReportFactory {
    private readonly Record _record;
    private readonly string _patientName;
    private readonly PersonPhoto _photo;
    private readonly System.Globalization.CultureInfo _culture;
    private readonly CaptureProcessor _analysis;
    private readonly AssessmentBundle _diagnoses;

    public ReportFactory(Record record,
        System.Globalization.CultureInfo culture,
        PersonPhoto photo,
        System.Threading.CancellationToken token = default(System.Threading.CancellationToken)) {

        _record = record;
        // A null culture falls back to the current UI culture as it is at construction; Create
        // calls given a null culture reuse this value.
        _culture = culture ?? System.Globalization.CultureInfo.CurrentUICulture;
        _photo = photo;

        // Formatted once with the constructor's culture and reused by every report, even one
        // requested in another culture. A missing subject becomes PersonIdentity.Unknown, but a
        // null record throws NullReferenceException here before any analysis.
        _patientName = ReportFormatting.FormatPersonTitle(record.GetSubject()?.GetIdentity() ?? PersonIdentity.Unknown,
            record.GetCapturedAt(),
            _culture,
            false);

        _analysis = new CaptureProcessor(record);

        // Cancellation throws OperationCanceledException only at these checks; none follows
        // ExecuteAll, so a constructed factory holds executed diagnoses.
        token.ThrowIfCancellationRequested();

        _analysis.EnsureExercisesAssigned();

        token.ThrowIfCancellationRequested();

        _analysis.RunPipeline(token);

        token.ThrowIfCancellationRequested();

        // Built from the processor's context and results, so it is created only after the pipeline
        // has run.
        _diagnoses
            = new AssessmentBundle(record, _analysis.GetContext(), _analysis.GetResults());

        _diagnoses.ExecuteAll();
    }

    /// <summary>
    /// Gets the record.
    /// </summary>
    /// <value>
    /// The record.
    /// </value>
    public Record Record() {
        return _record;
    }

    public System.Globalization.CultureInfo Culture() {
        return _culture;
    }

    public CaptureProcessor Analysis() {
        return _analysis;
    }

    public IReadOnlyList<ExerciseReportBase> Findings() {
        return _diagnoses.GetComponents();
    }

    public AssessmentBundle Bundle() {
        return _diagnoses;
    }

    /// <summary>
    /// Kinds other than Summary and Biomech throw NotSupportedException. If the language converts
    /// to a null culture, the Create method falls back to the factory's culture.
    /// </summary>
    public IPageDocument CreateReport(ReportKind kind, Language language) {
        switch (kind) {
            case ReportKind.Summary:
                return CreateSummary(CultureExtensions.ToCultureInfo(language));
            case ReportKind.Biomech:
                return CreateBiomechReport(CultureExtensions.ToCultureInfo(language));
            default:
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Gets the summary report.
    /// </summary>
    public IPageDocument CreateSummary(System.Globalization.CultureInfo culture) {
        var theCulture = culture ?? _culture;
        var title = _patientName;
        var builder = new PostureReportBuilder2(_diagnoses, _record, theCulture, title, _photo);
        // The document title joins the localized kind name, a string resolved from StringTable and
        // the subject title.
        return new PdfReport(
            ReportFormatting.GetReportKindName(ReportKind.Summary, theCulture) + StringTable.Resolve(1922795229) + title,
            builder,
            theCulture);
    }

    /// <summary>
    /// Gets the full report.
    /// </summary>
    public Report CreateBiomechReport(System.Globalization.CultureInfo culture) {
        var theCulture = culture ?? _culture;
        var title = _patientName;
        var profile = _record.GetSubject();
        Gender patientGender;

        if (profile != null) {
            patientGender = profile.GetGender();
        }
        else {
            patientGender = Gender.Unknown;
        }

        // Page numbers are set by hand and match the order of the motions array below, so both
        // change together when a page is added or moved.
        var reporter1 = new SummaryReportPage(_record, _diagnoses, theCulture, title);
        reporter1.SetPageNumber(1);

        var reporter2 = new StandingPostureFrontViewPage(_diagnoses, theCulture, title, patientGender);
        reporter2.SetPageNumber(2);

        var reporter3 = new StandingSideViewPage(_diagnoses, theCulture, title, patientGender);
        reporter3.SetPageNumber(3);

        var reporter4 = new StandingBalanceBilateralPage(_diagnoses, theCulture, title, patientGender);
        reporter4.SetPageNumber(4);

        var reporter5 = new BalancePage(_diagnoses, theCulture, title, patientGender);
        reporter5.SetPageNumber(5);

        var reporter6 = new StandingSideBendReport(_diagnoses, theCulture, title, patientGender);
        reporter6.SetPageNumber(6);

        var reporter7 = new DoubleLegSquatPage(_diagnoses, theCulture, title, patientGender);
        reporter7.SetPageNumber(7);

        var reporter8 = new SquatPage(_diagnoses, theCulture, title, patientGender);
        reporter8.SetPageNumber(8);

        // The raw data page gets no number and no diagnoses, and goes to Report apart from the
        // numbered pages.
        var reporter9 = new RawDataReporterReport(theCulture, title);

        IPageSource[] motions = {
            reporter1,
            reporter2,
            reporter3,
            reporter4,
            reporter5,
            reporter6,
            reporter7,
            reporter8
        };

        var report = new Report(
            ReportFormatting.GetReportKindName(ReportKind.Biomech, theCulture) + StringTable.Resolve(1922795229) + title,
            motions,
            theCulture, reporter9);

        return report;
    }

    /// <summary>
    /// Gets the supplementary report.
    /// </summary>
    public PostureReportBuilder CreateSupplement(System.Globalization.CultureInfo culture) {
        var theCulture = culture ?? _culture;
        // Returns the builder itself rather than a document, and passes it neither the title nor
        // the photo.
        var reporter = new PostureReportBuilder(_diagnoses, _record, theCulture);

        return reporter;
    }
}

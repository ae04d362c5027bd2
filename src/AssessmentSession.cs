/*
 * Holds together the objects that one assessment uses: a record, a report builder, a service
 * provider, style settings, a tracking-point evaluator and a bundle. Each object is handed back
 * unchanged through its own getter. The explanation player is the only object the session creates
 * itself, and it does so just once, at construction.
 */
using System;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment;

/// <summary>
/// Holds the objects one assessment works with. Only the ExplanationPlayer made by the factory is
/// disposed here; the passed-in objects are left to their owners.
/// </summary>
sealed class AssessmentSession
  : IDisposable
{
    private readonly Record record;

    private readonly PostureReportBuilder dataSource;

    private readonly IServiceProvider services;

    private readonly VisualizationStyleSettings storage;

    private readonly TrackingPointEvaluator processor;

    private readonly ExplanationPlayer resource;

    private readonly AssessmentBundle bundle;

    public void Dispose()
    {
        if (resource == null) { return; }

        resource.Dispose();
    }

    #region Construction

    /// <summary>
    /// No argument is checked; each is stored exactly as passed, so any getter can return null if
    /// null was passed in.
    /// </summary>
    public AssessmentSession(Record reference, PostureReportBuilder source, IServiceProvider settings,
      VisualizationStyleSettings store, TrackingPointEvaluator evaluator, AssessmentBundle capture,
      Func<ExplanationPlayer> factory = null)
    {
        record = reference;

        dataSource = source;

        storage = store;

        services = settings;

        processor = evaluator;

        // The factory runs once, here. Without a factory, resource stays null, GetResource returns
        // null, and Dispose does nothing.
        resource = factory == null ? null : factory();

        bundle = capture;
    }

    #endregion
    #region Methods

    public Record GetRecord()
    {
        var @this = this;

        return @this.record;
    }

    public PostureReportBuilder GetDataSource()
    {
        var @this = this;

        return @this.dataSource;
    }

    public VisualizationStyleSettings GetStorage()
    {
        var @this = this;

        return @this.storage;
    }

    public IServiceProvider GetServices()
    {
        var @this = this;

        return @this.services;
    }

    public TrackingPointEvaluator GetProcessor()
    {
        var @this = this;

        return @this.processor;
    }

    public AssessmentBundle GetBundle()
    {
        var @this = this;

        return @this.bundle;
    }

    public ExplanationPlayer GetResource()
    {
        var @this = this;

        return @this.resource;
    }

    #endregion
}

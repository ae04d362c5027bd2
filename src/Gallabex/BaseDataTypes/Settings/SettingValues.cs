namespace Gallabex.BaseDataTypes.Settings
{
    /// <summary>
    /// In every enum here the first member has value 0 and is what an unset field holds.
    /// </summary>
    public enum MandatoryOptionalDisabled
    {
        Mandatory,
        Optional,
        Disabled,
    }

    public enum VisualizationSmoothing
    {
        None,
        Normal,
        Aggressive,
    }

    public enum VisualizationColor
    {
        None,
        Blue,
        Gray,
    }

    public enum EasyModeBehavior
    {
        /// <summary>
        /// AskAlways, not Disabled, is the default for easy mode.
        /// </summary>
        AskAlways,
        AskRiskGroup,
        Disabled,
        DontAsk,
    }

    public enum MadrsMode
    {
        No,
        MandatoryBeforeScan,
        MandatoryAfterScan,
        OptionalAfterSummary,
        OptionalViaWeb,
    }

    public enum ScanResultsMode
    {
        None,
        OnlySummary,
        FeedbackAndSummary,
    }

    public enum PrintMode
    {
        No,
        PrintSinglePage,
        PrintAllPages,
    }

    public enum SendReportMode
    {
        No,
        Link,
        LinkAndSummaryReportAsPdfAttachment,
        LinkAndSummaryReportAsPngAttachment,
        SummaryReportAsPdfAttachment,
        SummaryReportAsPngAttachment,
    }
}

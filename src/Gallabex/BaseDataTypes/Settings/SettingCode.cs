namespace Gallabex.BaseDataTypes.Settings
{
    /// <summary>
    /// The first 25 members are the catalogue of SettingDefinition, in its order; the rest have only
    /// a display name. Codes travel to the server by name.
    /// </summary>
    public enum SettingCode
    {
        AllowAnonymousAccessToReportsUsingSecretLinks,
        MfaMode,
        SummaryReportLogo,
        SummaryReportProviderDescription,
        VisualizationSpatialSmoothing,
        VisualizationTemporalAveraging,
        VisualizationWallColor,
        VisualizationFloorColor,
        ContactsForPrivacyPolicy,
        AutomaticallySendReportToAddressAfterScan,
        MainLanguage,
        AlternativeLanguage1,
        AlternativeLanguage2,
        WelcomeScreenLogo,
        EasyModeBehaviorInQPScan,
        MadrsModeInQPScan,
        ShowMadrsResultsInQPScan,
        ShowScanResultsInQPScan,
        PrintModeInQPScan,
        SendReportToMeModeInQPScan,
        ShareReportModeInQPScan,
        AllowExecutionOfQLabFromQPScan,
        PracticeWithInstructionVideo,
        IsVoiceControlEnabled,
        AutomaticallyOpenLastScanInQLab,
        AutoLogoffOnExit,
        DefaultAuthLifetimeInDays,
        DefaultAutoLogoffOnExit,
        EnableOfflineLogin,
        MaxAuthLifetimeInDays,
        MinAuthLifetimeInDays,
        ReplyToEmailAddressForReports,
        StoreScansLocallyDays,
        TestPersonIdentification,
    }
}

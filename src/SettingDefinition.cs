/*
 * Builds a fixed catalog of setting definitions once, in the static constructor, and serves it
 * through a lookup by code and a full list. Each definition pairs a SettingCode with a scope, a
 * validation rule, an optional default value and an OrgUnitSource. The setters are private and are
 * called only while the constructor builds entries, so no code outside this class can change an
 * entry. The constructor fills a list, wraps it read-only, then builds a dictionary keyed by code
 * from that same list, so Find and GetAll hand out the same instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gallabex.BaseDataTypes;
using Gallabex.BaseDataTypes.Settings;

/// <summary>
///     A class reflecting the definition of a single setting
/// </summary>
public sealed class SettingDefinition
{
    private SettingCode saSettingCode;
    private SettingScope saSettingScope;
    /// <summary>
    /// Despite its name, this field holds the validation rule, set through SetValidator and read
    /// through GetValidator, not a setting value.
    /// </summary>
    private SettingRule saValue;
    /// <summary>
    /// Stays null for entries that never call SetDefaultValue, such as SummaryReportLogo or
    /// AlternativeLanguage1, so GetDefaultValue returns null for them. Value-type defaults like
    /// true or an enum member are stored boxed.
    /// </summary>
    private object saValueWhenNotSet;
    private OrgUnitSource saOrgUnitSource;


    /************************************************************************
    *   Definitions of all settings
    ************************************************************************/

    private static readonly IReadOnlyList<SettingDefinition> saSettingsDefinitions;

    /// <summary>
    /// Runs once, before the first use of SettingDefinition. If two entries shared a SettingCode,
    /// ToDictionary at the end would throw. Any use of the type would then fail with a type
    /// initialization error, so each code must appear only once in this list.
    /// </summary>
    static SettingDefinition()
    {
        var settings = new List<SettingDefinition>();

        // Each block needs its own new instance. Reusing the previous object would overwrite its
        // fields and add the same entry twice, which the dictionary step rejects as a duplicate
        // code.
        var definition = new SettingDefinition();
        definition.SetCode(SettingCode.AllowAnonymousAccessToReportsUsingSecretLinks);
        definition.SetScope(SettingScope.Security);
        definition.SetValidator(new SettingRule.BooleanRule());
        definition.SetDefaultValue(true);
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.MfaMode);
        definition.SetScope(SettingScope.Security);
        definition.SetValidator(new SettingRule.EnumRule(typeof(MandatoryOptionalDisabled)));
        definition.SetDefaultValue(MandatoryOptionalDisabled.Optional);
        definition.SetSource(OrgUnitSource.User);
        settings.Add(definition);

        // No default is set, so a reader of this setting gets null from GetDefaultValue when
        // nothing is stored.
        definition = new SettingDefinition();
        definition.SetCode(SettingCode.SummaryReportLogo);
        definition.SetScope(SettingScope.Reporting);
        definition.SetValidator(new SettingRule.ImageFormatRule());
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.SummaryReportProviderDescription);
        definition.SetScope(SettingScope.Reporting);
        definition.SetValidator(new SettingRule.MultilineTextRule(4000, 5));
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.VisualizationSpatialSmoothing);
        definition.SetScope(SettingScope.Visualization3D);
        definition.SetValidator(new SettingRule.EnumRule(typeof(VisualizationSmoothing)));
        definition.SetDefaultValue(VisualizationSmoothing.Normal);
        definition.SetSource(OrgUnitSource.User);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.VisualizationTemporalAveraging);
        definition.SetScope(SettingScope.Visualization3D);
        definition.SetValidator(new SettingRule.EnumRule(typeof(VisualizationSmoothing)));
        definition.SetDefaultValue(VisualizationSmoothing.Normal);
        definition.SetSource(OrgUnitSource.User);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.VisualizationWallColor);
        definition.SetScope(SettingScope.Visualization3D);
        definition.SetValidator(new SettingRule.EnumRule(typeof(VisualizationColor)));
        definition.SetDefaultValue(VisualizationColor.Blue);
        definition.SetSource(OrgUnitSource.User);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.VisualizationFloorColor);
        definition.SetScope(SettingScope.Visualization3D);
        definition.SetValidator(new SettingRule.EnumRule(typeof(VisualizationColor)));
        definition.SetDefaultValue(VisualizationColor.Gray);
        definition.SetSource(OrgUnitSource.User);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.ContactsForPrivacyPolicy);
        // Like every other entry here, this follows the same sequence of code, scope, rule,
        // optional default, source, then add. The Set calls each touch one field, so their order
        // within a block does not matter.
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.StringLengthRule(1, 1000));
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.AutomaticallySendReportToAddressAfterScan);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.EmailRule());
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        // MainLanguage gets English as its default. The two alternative language entries below
        // share the same enum rule but have no default and so yield null.
        definition.SetCode(SettingCode.MainLanguage);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.EnumRule(typeof(Language)));
        definition.SetDefaultValue(Language.English);
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.AlternativeLanguage1);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.EnumRule(typeof(Language)));
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.AlternativeLanguage2);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.EnumRule(typeof(Language)));
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.WelcomeScreenLogo);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.ImageFormatRule());
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.EasyModeBehaviorInQPScan);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.EnumRule(typeof(EasyModeBehavior)));
        definition.SetDefaultValue(EasyModeBehavior.AskRiskGroup);
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.MadrsModeInQPScan);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.EnumRule(typeof(MadrsMode)));
        definition.SetDefaultValue(MadrsMode.OptionalAfterSummary);
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.ShowMadrsResultsInQPScan);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.BooleanRule());
        definition.SetDefaultValue(true);
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.ShowScanResultsInQPScan);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.EnumRule(typeof(ScanResultsMode)));
        definition.SetDefaultValue(ScanResultsMode.FeedbackAndSummary);
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.PrintModeInQPScan);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.EnumRule(typeof(PrintMode)));
        definition.SetDefaultValue(PrintMode.PrintSinglePage);
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.SendReportToMeModeInQPScan);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.EnumRule(typeof(SendReportMode)));
        definition.SetDefaultValue(SendReportMode.LinkAndSummaryReportAsPdfAttachment);
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.ShareReportModeInQPScan);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.EnumRule(typeof(SendReportMode)));
        definition.SetDefaultValue(SendReportMode.LinkAndSummaryReportAsPdfAttachment);
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.AllowExecutionOfQLabFromQPScan);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.BooleanRule());
        definition.SetDefaultValue(true);
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.PracticeWithInstructionVideo);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.BooleanRule());
        definition.SetDefaultValue(true);
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.IsVoiceControlEnabled);
        definition.SetScope(SettingScope.QPostureScan);
        definition.SetValidator(new SettingRule.BooleanRule());
        definition.SetDefaultValue(true);
        definition.SetSource(OrgUnitSource.Scan);
        settings.Add(definition);

        definition = new SettingDefinition();
        definition.SetCode(SettingCode.AutomaticallyOpenLastScanInQLab);
        // QMovementLab appears as a scope only on this entry. It is also the only entry whose
        // OrgUnitSource is Installation.
        definition.SetScope(SettingScope.QMovementLab);
        definition.SetValidator(new SettingRule.BooleanRule());
        definition.SetDefaultValue(false);
        definition.SetSource(OrgUnitSource.Installation);
        settings.Add(definition);

        // The list is wrapped, not copied, and no other reference to it is kept, so the catalog
        // cannot be altered after this point. Its order is the order of the Add calls above, which
        // is the order GetAll returns.
        saSettingsDefinitions = settings.AsReadOnly();
        // This must come after the line above because the dictionary is built from
        // saSettingsDefinitions. GetCode supplies each key.
        saByCode = saSettingsDefinitions.ToDictionary(sd => sd.GetCode());
    }


    /************************************************************************
    *   Properties for a definition entry
    ************************************************************************/

    /// <summary>
    ///     The SettingCode
    /// </summary>
    public SettingCode GetCode() => saSettingCode;

    /// <summary>
    /// The private setters are used only by the static constructor; instances created elsewhere in
    /// this class would start with default field values.
    /// </summary>
    private void SetCode(SettingCode value) => saSettingCode = value;

    /// <summary>
    ///     Scope to which this setting belongs
    /// </summary>
    public SettingScope GetScope() => saSettingScope;

    private void SetScope(SettingScope value) => saSettingScope = value;

    /// <summary>
    ///     Rule used to validate values of this setting
    /// </summary>
    public SettingRule GetValidator() => saValue;

    /// <summary>
    /// Writes the rule into saValue, the field that GetValidator reads.
    /// </summary>
    private void SetValidator(SettingRule value) => saValue = value;

    /// <summary>
    ///     The value that applies, if no value is stored in the settings
    /// </summary>
    public object GetDefaultValue() => saValueWhenNotSet;

    /// <summary>
    /// Takes object so that one field can hold a bool or any enum default; callers of
    /// GetDefaultValue must cast to the type the rule expects.
    /// </summary>
    private void SetDefaultValue(object value) => saValueWhenNotSet = value;

    /// <summary>
    ///     How should an admin be enabled to set this setting?
    /// </summary>
    public OrgUnitSource GetSource() => saOrgUnitSource;

    private void SetSource(OrgUnitSource value) => saOrgUnitSource = value;

    /// <summary>
    ///     Returns true, if the scope of this setting is supported
    /// </summary>
    public bool IsSupportedScope()
    {
        // Security is not among these scopes, so the two Security entries,
        // AllowAnonymousAccessToReportsUsingSecretLinks and MfaMode, return false. LocalStorage is
        // accepted even though no entry in this catalog uses it.
        return GetScope() == SettingScope.LocalStorage ||
               GetScope() == SettingScope.QMovementLab ||
               GetScope() == SettingScope.QPostureScan ||
               GetScope() == SettingScope.Reporting ||
               GetScope() == SettingScope.Visualization3D;
    }

    /// <summary>
    ///     Localized display name of the SettingCode
    /// </summary>
    public string GetDisplayName(CultureInfo cultureInfo)
    {
        // The SettingCode is boxed to Enum to match the helper's parameter type. The culture
        // passed in is handed straight through.
        return EnumHelper.GetEnumDisplayName((Enum)GetCode(), cultureInfo);
    }


    /************************************************************************
    *   Getters
    ************************************************************************/

    private static readonly IReadOnlyDictionary<SettingCode, SettingDefinition> saByCode;

    /// <summary>
    /// Looks up the dictionary built in the static constructor. When the code has no entry,
    /// TryGetValue leaves vd at its default, so Find returns null rather than throwing, and callers
    /// must check for null.
    /// </summary>
    public static SettingDefinition Find(SettingCode id)
    {
        // The bool result is ignored on purpose: vd alone carries either the match or null.
        saByCode.TryGetValue(id, out var vd);
        return vd;
    }

    /// <summary>
    /// Returns the shared read-only wrapper, not a copy, in the order the static constructor added
    /// entries. Its elements are the same instances that Find returns.
    /// </summary>
    public static IReadOnlyList<SettingDefinition> GetAll()
    {
        return saSettingsDefinitions;
    }
} // public sealed class SettingDefinition

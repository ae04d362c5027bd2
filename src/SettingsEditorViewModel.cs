/*
 * Builds one editor per supported setting, optionally limited to requested codes or scopes, and
 * marks each editable when the cache lists it as overridable. Each editor's property changes feed
 * back into this view model, which re-notifies and re-evaluates the save command. Saving commits
 * every editor through the cache, shows an error on failure, and raises Saved only on success.
 * Saved handlers are added and removed with an atomic compare-exchange loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using App.Views;
using Gallabex;
using Gallabex.BaseDataTypes;
using Gallabex.BaseDataTypes.Settings;
using Gallabex.Properties;

#pragma warning disable 612 // ObsoleteAttribute
#pragma warning disable 618 // ObsoleteAttribute
public sealed class SettingsEditorViewModel : ObservableObject
{
    private static readonly Logger fLogger = new Logger(StringTable.Resolve(1922788304));

    private readonly OrgUnitSettingsCache fDAL;
    private readonly IUserInteractionService fUserInteractionService;
    /// <summary>
    /// May be null; it is only passed through to each editor's LoadAsync.
    /// </summary>
    private readonly Func<OrgUnitCode, string> fOrgToPath;
    private IEnumerable<SettingViewModel> fSettingsToEdit;
    private bool fInitializing;
    private readonly RelayCommand fSaveChangesCommand;
    private EventHandler Saved;

    public SettingsEditorViewModel(OrgUnitSettingsCache dal, IUserInteractionService userInteractionService, Func<OrgUnitCode, string> orgToPath = null)
    {
        fDAL = dal;
        fUserInteractionService = userInteractionService;
        fOrgToPath = orgToPath;

        // CanExecute reads HasErrors, so it must be re-queried whenever an editor's error state
        // changes.
        fSaveChangesCommand = new RelayCommand(_SaveChanges, () => !HasErrors);
    }

    #region INotifyPropertyChanged Members

    private void _SettingsToEditChanged(object sender, PropertyChangedEventArgs args)
    {
        // Only one property name is acted on; other editor changes are ignored here.
        if (args.PropertyName == StringTable.Resolve(1922788246))
        {
            OnPropertyChanged(StringTable.Resolve(1922787890));
            fSaveChangesCommand.RaiseCanExecuteChanged();
        }
    }
    #endregion

    #region Properties

    public IEnumerable<SettingViewModel> SettingsToEdit
    {
        get { return fSettingsToEdit; }
        private set
        {
            // A dependent notification follows a change so bindings on derived properties such as
            // HasAnySettingsToEdit refresh.
            if (SetProperty(value, ref fSettingsToEdit, StringTable.Resolve(1922787874)))
            {
                OnPropertyChanged(StringTable.Resolve(1922787853));
            }
        }
    }

    public bool HasAnySettingsToEdit
    {
        get { var fSettingsToEdit = SettingsToEdit; return (fSettingsToEdit != null && fSettingsToEdit.Any()); }
    }

    public bool IsInitializing
    {
        get { return fInitializing; }
        private set
        {
            SetProperty(value, ref fInitializing, StringTable.Resolve(1922787954));
        }
    }

    public bool HasErrors
    {
        get
        {
            var fSettingsToEdit = SettingsToEdit;
            // A null list gives false, as does a list whose editors all have a null Error.
            return (fSettingsToEdit != null && fSettingsToEdit.Any(s => s.Error != null));
        }
    }

    public ICommand SaveChangesCommand { get { return fSaveChangesCommand; } }

    public void AddSavedHandler(EventHandler value)
    {
        // Retries until Saved still holds the value read, so concurrent adds and removes are not
        // lost; adding the same handler twice registers it twice.
        EventHandler current = Saved;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
            current = Interlocked.CompareExchange(ref Saved, combined, previous);
        }
        while (current != previous);
    }

    public void RemoveSavedHandler(EventHandler value)
    {
        EventHandler current = Saved;
        EventHandler previous;
        do
        {
            previous = current;
            // Removes the last registration of value; removing a handler that is not present
            // leaves Saved unchanged.
            EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
            current = Interlocked.CompareExchange(ref Saved, remaining, previous);
        }
        while (current != previous);
    }

    #endregion
    #region Methods

    private void _SaveChanges()
    {
        // Rechecked because Execute can be called without consulting CanExecute first.
        if (!HasErrors)
        {
            try
            {
                // Editors committed before an exception are not rolled back here.
                SettingsToEdit.ForEachPrevious(s => s.Commit(fDAL));
            }
            catch (Exception ex)
            {
                fLogger.Warning(ex, StringTable.Resolve(1922787933));
                string message = Resources.ErrorSavingSettings;
                // Only ApplicationException messages are shown to the user; other exceptions
                // appear just in the log.
                if (ex is ApplicationException)
                {
                    message = message + Environment.NewLine + ex.Message;
                }
                fUserInteractionService.ShowErrorMessage(message, null);
                return;
            }
            Saved.RaiseEvent(this);
        }
    }

    /// <summary>
    /// Initializes this view model.
    /// </summary>
    public Task LoadSettingsByScope(SettingScope[] scopes)
    {
        // Null scopes pass null so that every supported setting loads; an empty array yields an
        // empty code list and therefore no editors.
        SettingCode[] allSettingCodes = scopes != null ? SettingDefinition.GetAll().Where(r => scopes.Contains(r.GetScope())).Select(r => r.GetCode()).ToArray() : null;
        return LoadSettings(allSettingCodes);
    }

    /// <summary>
    /// Initializes this view model.
    /// </summary>
    public async Task LoadSettings(SettingCode[] settingCodes)
    {
        IsInitializing = true;
        try
        {
            List<SettingCode> overridableCodes = (await fDAL.GetOverridableSettings()).ToList();

            IEnumerable<SettingCode> codesToLoad = SettingDefinition.GetAll()
                                                                    .Where(s => s.IsSupportedScope())
                                                                    .Select(s => s.GetCode());
            if (settingCodes != null)
            {
                // Intersect also removes duplicates: supported {A,B,C} with requested {B,D,B}
                // loads only B.
                codesToLoad = codesToLoad.Intersect(settingCodes);
            }

            IEnumerable<SettingViewModel> editors = await codesToLoad.SelectAsync(code => CreateEditorAsync(code, overridableCodes.Contains(code)), false);
            // Codes with no definition produce null editors, which are dropped before the list is
            // published.
            SettingsToEdit = editors.WhereHasValue()
                                    .ToList()
                                    .AsReadOnly();
        }
        finally
        {
            // Reset in finally so an exception from the cache or an editor does not leave
            // IsInitializing stuck at true.
            IsInitializing = false;
        }
    }

    private async Task<SettingViewModel> CreateEditorAsync(SettingCode code, bool isEditable)
    {
        SettingDefinition definition = SettingDefinition.Find(code);
        if (definition == null)
        {
            return null;
        }
        SettingViewModel setting;
        // Validator types are tested in order and the first match wins; any other validator falls
        // back to a plain text editor.
        if (definition.GetValidator() is SettingRule.BooleanRule)
        { setting = new YesNoSettingViewModel(definition, isEditable); }
        else if (definition.GetValidator() is SettingRule.MultilineTextRule)
        { setting = new MultilineTextSettingItem(definition, isEditable); }
        else if (definition.GetValidator() is SettingRule.IntegerRangeRule)
        { setting = new IntRangeOption(definition, isEditable); }
        else if (definition.GetValidator() is SettingRule.EnumRule)
        { setting = new EnumSettingViewModel(definition, isEditable); }
        else if (definition.GetValidator() is SettingRule.ImageFormatRule)
        { setting = new ImageSettingItem(definition, isEditable, fUserInteractionService); }
        else
        { setting = new TextSettingItem(definition, isEditable); }
        // Subscribed before LoadAsync so changes raised while loading already reach the view
        // model.
        setting.PropertyChanged += _SettingsToEditChanged;
        await setting.LoadAsync(fDAL, fOrgToPath).ConfigureAwait(false);
        return setting;
    }

    #endregion
}
#pragma warning restore 612 // ObsoleteAttribute
#pragma warning restore 618 // ObsoleteAttribute

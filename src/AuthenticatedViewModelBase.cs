/*
 * Tracks whether the user is signed in, loads the current user's details from a user service
 * created on demand, and tells listeners when the sign-in state changes. TrySignInAsync signs in
 * through the auth service. Unless a refresh is forced, it first checks the cached session with
 * the user service, and then loads the user. On failure it asks the subclass's
 * HandleAuthenticationError whether to retry with a forced refresh. Each sign-in attempt, and each
 * sign-out that runs, ends in OnAuthenticationChanged, which recomputes IsAuthenticated from the
 * stored profile and raises the changed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using In = System.Windows.Input;
using System.Threading.Tasks;
using System.Threading;
using Gallabex;
using Gallabex.Authentication;
using Gallabex.BaseDataTypes;
using Gallabex.Communication.Shared;


public abstract class AuthenticatedViewModelBase : ObservableObject
{
    private readonly AuthenticationContext authenticationContext;
    private readonly Func<IUserService> getCommunicator;
    private readonly IUserInteractionService userInteractionService;

    private bool isAuthenticated;
    private UserInfo? userInfo;
    private EventHandler? isAuthenticatedChanged;
    private readonly RelayCommand signOutCommand;
    /// <summary>
    /// Returning true makes TrySignInAsync retry with a forced refresh; false ends the attempt with
    /// a false result.
    /// </summary>
    protected abstract bool HandleAuthenticationError(AbortException exception);

    protected AuthenticatedViewModelBase(
        AuthenticationContext authenticationContext,
        Func<IUserService> getCommunicator,
        IUserInteractionService? userInteractionService = null)
        : base()
    {
        this.authenticationContext = authenticationContext;
        this.getCommunicator = getCommunicator;
        // May be null; every use goes through a null-conditional call, so errors are then simply
        // not shown.
        this.userInteractionService = userInteractionService;

        signOutCommand = new RelayCommand
        (
            () => RefreshAuthenticationAsync(),
            () => canSignOut()
        );

        // Sets IsAuthenticated from any profile the auth service already holds, so a restored
        // session counts as signed in before any sign-in call.
        OnAuthenticationChanged();
    }

    #region Properties

    protected AuthenticationContext GetAuthContext()
    {return authenticationContext;}

    protected AuthService GetAuthService()
    {return GetAuthContext().Service;}

    protected Func<IUserService> GetLoginProviderFactory()
    {return getCommunicator;}

    protected IUserInteractionService GetUserInteractionService()
    {return userInteractionService;}

    public bool IsAuthenticated
    {
        get => isAuthenticated;
        private set
        {
            // The sign-out command's enabled state depends on this value, so it is re-queried only
            // when the value actually changes.
            if (SetProperty(value, ref isAuthenticated))
                signOutCommand.RaiseCanExecuteChanged();
        }
    }

    public UserInfo? UserInfo
    {
        get => userInfo;
        private set
        {
            // Keeps the shared context's display name in step; setting UserInfo to null clears it
            // there too.
            if (SetProperty(value, ref userInfo))
                GetAuthContext().UserDisplayName = userInfo?.DisplayName;
        }
    }

    #endregion

    #region Construction

    public void AddAuthenticationChangedHandler(EventHandler handler)
    {
        // Lock-free add: the swap only succeeds if the field still holds the snapshot, otherwise
        // the loop recombines with the newer list.
        EventHandler? current = isAuthenticatedChanged;
        EventHandler? previous;
        do
        {
            previous = current;
            var combined = (EventHandler?)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref isAuthenticatedChanged, combined, previous);
        }
        while (current != previous);
    }

    public void RemoveAuthenticationChangedHandler(EventHandler handler)
    {
        // Same retry loop as adding; removing a handler that is not present leaves the list as it
        // was.
        EventHandler? current = isAuthenticatedChanged;
        EventHandler? previous;
        do
        {
            previous = current;
            var remaining = (EventHandler?)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref isAuthenticatedChanged, remaining, previous);
        }
        while (current != previous);
    }

    #endregion

    #region Sign in/out

    public In.ICommand SignOutCommand => signOutCommand;

    public async Task<bool> TrySignInAsync(bool forceRefresh)
    {
        try
        {
            // Repeats only when HandleAuthenticationError asks for a retry, or when the cached
            // session proves invalid; every repeat uses forceRefresh true.
            while (true)
            {
                bool signedIn;
                try
                {
                    signedIn = await GetAuthService().SignInAsync(forceRefresh, default(CancellationToken));
                }
                catch (ApplicationException exception)
                {
                    // Sign-in errors of this type are shown and end the attempt without a retry.
                    GetUserInteractionService()?.ShowErrorMessage(exception.Message);
                    return false;
                }

                if (!signedIn)
                    return false;

                AbortException? failCauseException = null;
                try
                {
                    var communicator = GetLoginProviderFactory().Invoke();
                    var isValid = true;
                    if (!forceRefresh)
                        isValid = await communicator.SetExpiryDate(GetAuthService().GetCacheTimestamp(), CancellationToken.None);
                    if (isValid)
                    {
                        UserInfo = await communicator.GetCurrentUser(CancellationToken.None);
                        return true;
                    }
                }
                catch (AbortException exception)
                {
                    failCauseException = exception;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is reported to the subclass as a failed API call.
                    if (!HandleAuthenticationError(new ApiCallFailedException())) return false;
                }

                if (failCauseException is not null)
                {
                    // An expired session is cleared before the handler runs; sign-out errors are
                    // ignored so the handler is still reached.
                    if (failCauseException is ExpiredSessionException) try
                    {await GetAuthService().SignOutAsync(default(CancellationToken));} catch {}
                    if (!HandleAuthenticationError(failCauseException)) return false;
                }

                forceRefresh = true;
            }
        }
        finally
        {
            // Runs on every exit, including exceptions, so listeners always see the recomputed
            // state.
            OnAuthenticationChanged();
        }
    }

    public async void RefreshAuthenticationAsync()
    {
        // Invoked by SignOutCommand; does nothing and raises no event when not signed in.
        if (!IsAuthenticated) return;

        // Cleared before signing out, so the context's display name is reset even if sign-out
        // fails.
        UserInfo = null;
        try
        {
            await GetAuthService().SignOutAsync(default(CancellationToken));
        }
        catch (Exception exception)
        {
            GetUserInteractionService()?.ShowErrorMessage(exception.Message);
        }
        OnAuthenticationChanged();
    }

    #endregion

    #region Org units

    public bool HasOrgUnitAccess(OrgUnitCode? code)
    {
        if (code is null) return false;
        var table = UserInfo?.UsableOrgUnits;
        if (table is null) return false;
        // Null code, missing user info or missing table all give false.
        return table.Any(_ => _.Code == code);
    }

    public OrgUnitCodeFilter UsableOrgUnitsFilter
    {
        // Without user info or org units, the empty filter is used; otherwise the filter holds
        // each unit code's string form.
        get {return
            UserInfo?.UsableOrgUnits?.Select(static _ => _.Code.ToString())
            is IEnumerable<string> list
            ? new(list)
            : OrgUnitCodeFilter.Empty;}
    }

    public async Task<bool> EnsureUserInfoLoadedAsync()
    {
        // Loads only when missing; a failed load returns false and leaves UserInfo null.
        if (UserInfo is null)
            try
            {
                UserInfo = await GetLoginProviderFactory().Invoke()
                    .GetCurrentUser(CancellationToken.None);
            }
            catch (AbortException)
            {return false;} catch (OperationCanceledException) {return false;}

        return true;
    }

    #endregion

    #region Helpers

    protected virtual void OnAuthenticationChanged()
    {
        // Signed-in state follows the stored profile, not whether UserInfo has been loaded.
        IsAuthenticated = GetAuthService().GetUserProfile() != null;
        ThreadPoolExtensions.RaiseEvent(isAuthenticatedChanged, this);
    }

    protected string? GetUserDisplayText()
    {
        // Before user info loads, the login comes from the stored profile.
        var login = UserInfo?.Login ?? GetAuthService().GetUserProfile()?.GetSecond();

        var displayName = UserInfo?.DisplayName;

        var effectiveOrgUnit =
            UserInfo?.BelongsToOrgUnit?.DisplayName ??
            (string?)UserInfo?.BelongsToOrgUnit?.Code;

        // Example: display name "D", org unit "O" and login "L" give "D - O", a newline, then "L";
        // without a display name, "L", a newline, then "O".
        if (login is null)
            return null;

        if (displayName is null)
            return effectiveOrgUnit is not null
                ? login + Environment.NewLine + effectiveOrgUnit
                : login;

        if (effectiveOrgUnit is not null)
            return $"{displayName} - {effectiveOrgUnit}{Environment.NewLine}{login}";

        return displayName + Environment.NewLine + login;
    }

    protected string? GetUserLoginName()
    {
        // Prefers the display name, then the loaded login, then the profile's login.
        return UserInfo?.DisplayName
            ?? UserInfo?.Login
            ?? GetAuthService().GetUserProfile()?.GetSecond();
    }

    #endregion

    #region Bindables

    /// <summary>
    /// The sign-out command's CanExecute; it follows IsAuthenticated.
    /// </summary>
    private bool canSignOut()
    {return IsAuthenticated;}

    #endregion
}

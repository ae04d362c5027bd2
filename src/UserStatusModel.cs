/// <summary>
/// Keeps two display strings about the signed-in user, refreshed when authentication changes or
/// when Reset is called. Both strings are null while the user is not authenticated. On an
/// authentication error it shows a message if an interaction service exists.
/// </summary>
internal sealed class UserStatusModel
    : AuthenticatedViewModelBase
    , IResettable
{
    private string formattedUserInfo;
    private string authenticationStatus;

    public UserStatusModel(Gallabex.Authentication.AuthenticationContext authenticationContext, System.Func<IUserService> getCommunicator, Gallabex.IUserInteractionService userInteractionService = null)
        : base(authenticationContext, getCommunicator, userInteractionService)
    {
    }

    public string FormattedUserInfo
    {
        get { return formattedUserInfo; }
        private set { SetProperty(value, ref formattedUserInfo, StringTable.Resolve(1922823921)); }
    }
    public string AuthenticationStatus
    {
        get { return authenticationStatus; }
        private set { SetProperty(value, ref authenticationStatus, StringTable.Resolve(1922823897)); }
    }
    protected override bool HandleAuthenticationError(AbortException caught)
    {
        // The error message is shown only when an interaction service was supplied, but the return
        // value does not depend on that.
        if ((base.GetUserInteractionService()) != null)
        {
            var message = (caught is ExpiredSessionException) ? Gallabex.Lab.Properties.Resources.NotAuthorizedForProgram : Gallabex.Lab.Properties.Resources.NetworkOrServerError;
            base.GetUserInteractionService().ShowErrorMessage(message, null);
        }
        // Only an expired session counts as handled; every other AbortException reports false.
        return caught is ExpiredSessionException;
    }
    protected override void OnAuthenticationChanged()
    {
        base.OnAuthenticationChanged();
        // Refreshing here keeps both strings in step with each authentication change.
        UpdateUserInfo();
    }
    private void UpdateUserInfo()
    {
        FormattedUserInfo = (IsAuthenticated) ? base.GetUserDisplayText() : null;
        // The login name fills the placeholder in the signed-in format string.
        AuthenticationStatus = (!IsAuthenticated) ? null : string.Format(Gallabex.Lab.Properties.Resources.AuthenticationStatusSignedIn, base.GetUserLoginName());
    }
    public void Reset()
    {
        (this).UpdateUserInfo();
    }
}

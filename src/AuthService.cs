/*
 * Signs a user in and out through an MSAL public client, using an authority built from a tenant
 * and a policy name, and hands out the current authorization header. SignInAsync, SignOutAsync,
 * SetParentWindow and token renewal share one semaphore. GetAccessTokenAsync only tries to take
 * it, and when it is busy returns the header it already holds. Each successful acquisition is
 * wrapped in an AuthSession, which reads claims and a two-part profile from the ID token on
 * demand. That session is the shared state the public methods read and replace. Tokens persist in
 * a file-backed cache, whose last-access time is stamped after each interactive sign-in.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Identity.Client;
using Gallabex.Properties;

public sealed partial class AuthService
{
    #region Fields
    /// <summary>
    /// Holds one scope, built in the constructor from the tenant name; every acquisition requests
    /// exactly this scope.
    /// </summary>
    private readonly string[] _scopes;
    private readonly TokenCacheStore _fileTokenCache;
    private readonly PublicClientApplication _clientApplication;
    private readonly string _endpointUrl;
    private readonly string _policy;
    private readonly string _apiScopePolicy;
    /// <summary>
    /// Stays null until SetParentWindow receives a window, and in that case interactive prompts get
    /// no parent handle.
    /// </summary>
    private UIParent _uiParent;
    public static readonly string CacheFileName = StringTable.Resolve(1922805019);
    /// <summary>
    /// A count of one makes this a mutex. SemaphoreSlim is not reentrant, so no code holding it may
    /// call another method that also waits on it.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
    /// <summary>
    /// Null means signed out. GetAccessTokenAsync reads it without holding the semaphore, so every
    /// access goes through the two accessors below.
    /// </summary>
    private LockedValue2<AuthSession> _authenticationInfo = new LockedValue2<AuthSession>(null);
    private static readonly Uri IDENTITY_AAD_ENDPOINT = new Uri(StringTable.Resolve(1922805000));
    #endregion Fields

    #region Constructors
    /// <summary>
    /// tenantName feeds both the scope and, through _endpointUrl, every authority string. When no
    /// cache path is given, the cache file sits in the entry directory under CacheFileName.
    /// </summary>
    public AuthService(string tenantName, string clientId, string policy,
        string apiScopePolicy = null, string tokenCacheFilePath = null)
    {
        _endpointUrl = tenantName;
        _scopes = new[] { string.Format(StringTable.Resolve(1922805046), tenantName) };

        if (string.IsNullOrEmpty(tokenCacheFilePath))
        {
            tokenCacheFilePath = Path.Combine(PathHelper.GetEntryDirectory(false), CacheFileName);
        }

        _fileTokenCache = new TokenCacheStore(tokenCacheFilePath);
        // The cache store must exist before this line, because its cache is handed to the client.
        // _endpointUrl must already be set, because GetAuthority reads it.
        _clientApplication = new PublicClientApplication(clientId, GetAuthority(policy), GetTokenCache());
        this._policy = policy;
        this._apiScopePolicy = apiScopePolicy;
    }
    #endregion Constructors

    #region Functions
    private AuthSession GetAuthenticationInfo()
    {
        return _authenticationInfo.Value;
    }

    private void SetAuthenticationInfo(AuthSession value)
    {
        _authenticationInfo.Value = value;
    }

    /// <summary>
    /// Gets the B2C token cache used by the authentication provider and authentication service.
    /// </summary>
    /// <returns>The token cache instance.</returns>
    private TokenCache GetTokenCache()
    {
        return _fileTokenCache.GetCache();
    }

    /// <summary>
    /// Sessions are stored only once they carry a profile, so a non-null session here always yields
    /// a non-null pair.
    /// </summary>
    public TextPair GetUserProfile()
    {
        var authenticationInfo = GetAuthenticationInfo();
        if (authenticationInfo == null)
        {
            return null;
        }

        return authenticationInfo.GetProfile();
    }

    /// <summary>
    /// This value moves only after an interactive acquisition; silent renewals leave it unchanged.
    /// </summary>
    public DateTime GetCacheTimestamp()
    {
        return _fileTokenCache.GetLastAccess();
    }

    /// <param name="parent">
    /// WPF top level window. Needed by the authenticator for the UI parent.
    /// </param>
    public void SetParentWindow(Window parent)
    {
        // Waits synchronously so the parent handle cannot change while a sign-in that uses it is
        // in progress.
        _semaphore.Wait();
        try
        {
            if (parent == null)
            {
                _uiParent = null;
                return;
            }

            var interopHelper = new WindowInteropHelper(parent);
            // Creates the native handle if the window has not been shown yet, so a valid handle
            // exists before the first render.
            interopHelper.EnsureHandle();
            var windowHandle = interopHelper.Handle;
            _uiParent = new UIParent(windowHandle);
        }
        finally
        {
            _semaphore.Release();
        }
    }
    /// <returns>true if signed in successfully, false otherwise</returns>
    public async Task<bool> SignInAsync(bool forceInteractive, CancellationToken token)
    {
        await _semaphore.WaitAsync(token).ConfigureAwait(false);

        try
        {
            // When forceInteractive is set, cached accounts are ignored and the NewAccount path
            // always shows a forced login prompt.
            var hasAccounts = !forceInteractive && _clientApplication.Users.Any();
            SignInAuthenticationType defaultAuthenticationType =
                hasAccounts ? SignInAuthenticationType.ReUsingExistingAccount : SignInAuthenticationType.NewAccount;


            var authenticationInfo = await AcquireTokenAsync(_policy, defaultAuthenticationType, null).ConfigureAwait(false);

            if (authenticationInfo != null)
            {
                bool hasProfile = authenticationInfo.HasProfile();
                bool isPartner = HasClaim(authenticationInfo.GetClaims(), StringTable.Resolve(1922804457));
                bool hasApiScopePolicy = !string.IsNullOrEmpty(_apiScopePolicy);

                // Runs a second acquisition only when all three conditions hold. It uses the
                // profile's second value as the login hint, trying silent first and prompting if
                // that fails. If this second step returns null, nothing is stored and the method
                // returns false.
                if (hasProfile & isPartner & hasApiScopePolicy)
                {
                    authenticationInfo = await AcquireTokenAsync(_apiScopePolicy, SignInAuthenticationType.ReUsingExistingAccount, authenticationInfo.GetProfile().GetSecond()).ConfigureAwait(false);
                }

                if (authenticationInfo?.HasProfile() == true)
                {
                    SetAuthenticationInfo(authenticationInfo);

                    return true;
                }
            }
        }
        finally
        {
            _semaphore.Release();
        }

        // Reached when acquisition gave null, for example after a recoverable MSAL error, or when
        // the token carried no profile. Exceptions still propagate after the semaphore is
        // released.
        return false;
    }

    /// <summary>
    /// Sign out the user
    /// </summary>
    public async Task SignOutAsync(CancellationToken token)
    {
        await _semaphore.WaitAsync(token).ConfigureAwait(false);

        try
        {
            // The cache is cleared first so no cached account can be reused silently. The
            // in-memory session is cleared last, after which GetAccessTokenAsync returns null.
            ClearTokenCache();
            EndBrowserSession();
            SetAuthenticationInfo(null);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    [DllImport("wininet.dll", EntryPoint = "InternetSetOption", SetLastError = true)]
    private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);
    private void EndBrowserSession()
    {
        // Ends the process's WinINet browser session, which discards session cookies, so a later
        // prompt does not start from that web session.
        InternetSetOption(IntPtr.Zero, 42 /*INTERNET_OPTION_END_BROWSER_SESSION*/, IntPtr.Zero, 0);
    }

    /// <summary>
    /// Gets the authorization header of the signed-in user, renewing the token silently when possible.
    /// </summary>
    public async Task<string> GetAccessTokenAsync(CancellationToken token)
    {
        // This cheap check avoids touching the semaphore when no one is signed in.
        if (GetAuthenticationInfo()?.HasProfile() != true)
        {
            return null;
        }

        // Wait(0) returns at once. If a sign-in, sign-out or another renewal holds the lock,
        // renewal is skipped and the current session's header is returned.
        if (_semaphore.Wait(0))
        {
            try
            {
                var currentInfo = GetAuthenticationInfo();
                // The session is read again because a sign-out may have cleared it after the check
                // above.
                if (currentInfo == null)
                {
                    return null;
                }

                // A session's stored id is the policy it was acquired under, so this renews
                // silently under that same policy and never shows UI.
                var authenticationInfo = await AcquireTokenAsync(currentInfo.GetAccountId(), SignInAuthenticationType.ReUsingExistingAccountSilent, null).ConfigureAwait(false);

                // Returns null rather than a stale header when renewal failed or produced a
                // different user.
                if (!TryUpdateAuthenticationInfo(authenticationInfo))
                {
                    return null;
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        return GetAuthenticationInfo()?.GetAuthorizationHeader();
    }

    /// <summary>
    /// Returns true when the new session equals the current one, or has the same profile first
    /// value, in which case it replaces the current one. Example: if the current first value is "a"
    /// and the new profile is missing, null is compared with "a", giving false, and the current
    /// session is kept.
    /// </summary>
    private bool TryUpdateAuthenticationInfo(AuthSession authenticationInfo)
    {
        if (authenticationInfo == null)
        {
            return false;
        }

        if (GetAuthenticationInfo().Equals(authenticationInfo))
        {
            return true;
        }

        bool isSameUser = authenticationInfo.GetProfile()?.GetFirst() == GetAuthenticationInfo().GetProfile().GetFirst();
        if (isSameUser)
        {
            SetAuthenticationInfo(authenticationInfo);
        }

        return isSameUser;
    }

    /// <summary>
    /// NewAccount always prompts. ReUsingExistingAccountSilent never prompts and returns null when
    /// nothing cached works. ReUsingExistingAccount tries silent first and then prompts.
    /// Recoverable MSAL errors yield null, other MSAL errors are rethrown, and network failures are
    /// wrapped.
    /// </summary>
    private async Task<AuthSession> AcquireTokenAsync(string policy, SignInAuthenticationType authenticationType, string loginHint)
    {
        AuthenticationResult authenticationResult = null;
        bool acquiredInteractively = false;

        try
        {
            switch (authenticationType)
            {
                case SignInAuthenticationType.NewAccount:
                    authenticationResult = await AcquireTokenInteractiveAsync(policy, UIBehavior.ForceLogin, loginHint).ConfigureAwait(false);
                    acquiredInteractively = true;
                    break;

                case SignInAuthenticationType.ReUsingExistingAccountSilent:
                    authenticationResult = await AcquireTokenSilentAsync(policy).ConfigureAwait(false);

                    if (authenticationResult == null)
                    {
                        return null;
                    }

                    break;

                case SignInAuthenticationType.ReUsingExistingAccount:
                    authenticationResult = await AcquireTokenSilentAsync(policy).ConfigureAwait(false);

                    if (authenticationResult == null)
                    {
                        // No existing credentials
                        authenticationResult = await AcquireTokenInteractiveAsync(policy, null, loginHint).ConfigureAwait(false);
                        acquiredInteractively = true;
                    }

                    break;
            }
        }
        catch (MsalException msalException)
        {
            // This check can itself clear the cache or throw an ApplicationException before it
            // answers.
            if (!IsRecoverableMsalException(msalException))
            {
                throw;
            }

            return null;
        }
        catch (HttpRequestException httpRequestException)
        {
            // Network failures surface as a service-unavailable ApplicationException, with the
            // original exception kept as the inner one.
            throw new ApplicationException(Resources.Adb2cAuthenticationNotAvailable, httpRequestException);
        }

        if (acquiredInteractively)
        {
            _fileTokenCache.SetLastAccess(DateTime.UtcNow);
        }

        // The policy becomes the session's account id, which GetAccessTokenAsync later passes back
        // as the policy for silent renewal.
        return new AuthSession(policy, authenticationResult);
    }

    private Task<AuthenticationResult> AcquireTokenInteractiveAsync(string policy, UIBehavior? behavior, string loginHint)
    {
        // Examples: no behavior and no hint gives ForceLogin; a hint without a behavior gives
        // SelectAccount; an explicit behavior is used as given.
        if (!behavior.HasValue && loginHint == null)
        {
            behavior = UIBehavior.ForceLogin;
        }

        // Builds the authority from the policy on every call, so it overrides the client's default
        // authority.
        return _clientApplication.AcquireTokenAsync(_scopes, loginHint, behavior ?? UIBehavior.SelectAccount, null, null, GetAuthority(policy), _uiParent);
    }

    /// <summary>
    /// Acquires a token silently for the first cached user.
    /// </summary>
    private async Task<AuthenticationResult> AcquireTokenSilentAsync(string policy)
    {
        // Only the first cached user is tried; any other cached accounts are never used here.
        var user = _clientApplication.Users.FirstOrDefault();

        if (user == null)
        {
            return null;
        }

        try
        {
            return await _clientApplication.AcquireTokenSilentAsync(_scopes, user, GetAuthority(policy), false).ConfigureAwait(false);
        }
        catch (MsalUiRequiredException)
        {
            // A required-UI failure maps to null, so the caller decides whether to prompt.
            return null;
        }
    }

    /// <summary>
    /// Sorts error codes into three outcomes. True makes the caller return null, false makes it
    /// rethrow, and some codes throw an ApplicationException with a user-facing message. A null
    /// code counts as not recoverable.
    /// </summary>
    private bool IsRecoverableMsalException(MsalException exception)
    {
        string errorCode = exception.ErrorCode;
        if (errorCode == null)
        {
            return false;
        }

        if (errorCode == StringTable.Resolve(1922805096) ||
            errorCode == StringTable.Resolve(1922805066))
        {
            return true;
        }

        if (errorCode == StringTable.Resolve(1922805174))
        {
            // Clears the cache before throwing, so the next attempt does not start from the cached
            // state.
            ClearTokenCache();
            throw new ApplicationException(Resources.Adb2cAuthenticationMisconfigured);
        }

        if (errorCode == StringTable.Resolve(1922805148))
        {
            throw new ApplicationException(Resources.Adb2cPasswordResetNotSupported);
        }

        if (errorCode == StringTable.Resolve(1922805244))
        {
            // Clears the cache and recovers: the current sign-in returns false, and the next
            // attempt starts with no cached accounts.
            ClearTokenCache();
            return true;
        }

        if (errorCode == StringTable.Resolve(1922805204) ||
            errorCode == StringTable.Resolve(1922804789) ||
            errorCode == StringTable.Resolve(1922804763) ||
            errorCode == StringTable.Resolve(1922804863) ||
            errorCode == StringTable.Resolve(1922804834))
        {
            // All five codes map to the not-available message, with the MSAL exception kept as the
            // inner one.
            throw new ApplicationException(Resources.Adb2cAuthenticationNotAvailable, exception);
        }

        return false;
    }

    private static string GetClaimValueFromClaims(IEnumerable<Claim> claims, string claimName)
    {
        // Returns the value of the first claim with that type, or null when absent; later
        // duplicates are ignored.
        return claims.FirstOrDefault(claim => claim.Type == claimName)?.Value;
    }

    private static bool HasClaim(IEnumerable<Claim> claims, string claimName)
    {
        // A missing claim gives null, which never matches, so HasClaim is true only when the claim
        // exists and matches ignoring case.
        return string.Equals(GetClaimValueFromClaims(claims, claimName), StringTable.Resolve(1922804815),
            StringComparison.InvariantCultureIgnoreCase);
    }

    private string GetAuthority(string signInPolicy)
    {
        return string.Format(StringTable.Resolve(1922804804),
            _endpointUrl,
            signInPolicy);
    }
    #endregion Functions

    /// <summary>
    /// Immutable wrapper around one acquisition result. Derived values are computed on first use
    /// and cached by Lazy, which is thread-safe in its default mode.
    /// </summary>
    private sealed class AuthSession : IEquatable<AuthSession>
    {
        private readonly AuthenticationResult _result;
        private readonly string _accountId;
        private readonly Lazy<string> _authorizationHeader;
        private readonly Lazy<IEnumerable<Claim>> _claims;
        private readonly Lazy<TextPair> _profile;

        public AuthSession(string accountId, AuthenticationResult result)
        {
            _accountId = accountId;
            _result = result;
            _authorizationHeader = new Lazy<string>(CreateAuthorizationHeader);
            _claims = new Lazy<IEnumerable<Claim>>(ReadClaims);
            _profile = new Lazy<TextPair>(ReadProfile);
        }

        public string GetAccountId()
        {
            return _accountId;
        }

        public string GetAuthorizationHeader()
        {
            return _authorizationHeader.Value;
        }

        private string CreateAuthorizationHeader()
        {
            return _result.CreateAuthorizationHeader();
        }

        public IEnumerable<Claim> GetClaims()
        {
            return _claims.Value;
        }

        private IEnumerable<Claim> ReadClaims()
        {
            // Parsing happens only on first access to the claims. A malformed ID token therefore
            // throws there, not in the constructor.
            return new JwtSecurityToken(_result.IdToken).Claims;
        }

        public TextPair GetProfile()
        {
            return _profile.Value;
        }

        public bool HasProfile()
        {
            return GetProfile() != null;
        }

        /// <summary>
        /// Both claims must be non-empty. If either is missing, the result is null, HasProfile is
        /// false, and sign-in will not store the session.
        /// </summary>
        private TextPair ReadProfile()
        {
            var claims = GetClaims();
            string first = GetClaimValueFromClaims(claims, StringTable.Resolve(1922804429));
            if (string.IsNullOrEmpty(first))
            {
                return null;
            }

            string second = GetClaimValueFromClaims(claims, StringTable.Resolve(1922804419));
            if (string.IsNullOrEmpty(second))
            {
                return null;
            }

            return new TextPair(first, second);
        }

        public IUser GetUser()
        {
            return _result.User;
        }

        public bool Equals(AuthSession other)
        {
            if (other == null)
            {
                return false;
            }

            if (other.GetAccountId() != GetAccountId())
            {
                return false;
            }

            // Compares result instances by reference, so two acquisitions with identical tokens
            // still differ. A renewal that returns a new result therefore goes through the
            // same-user check.
            return ReferenceEquals(other._result, _result);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AuthSession);
        }

        public override int GetHashCode()
        {
            // Matches Equals, because equal sessions share both the id and the result instance.
            return GetAccountId().GetHashCode() ^ _result.GetHashCode();
        }
    }
}

// Stand-in for the sign-in library (MSAL 1.x, Microsoft.Identity.Client), not a rebuilt identity
// service: it signs in a local account, with no network and no window, and issues a token that the
// project's own code reads.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public sealed class PublicClientApplication
    {
        private readonly string _clientId;
        private readonly TokenCache _userTokenCache;

        public PublicClientApplication(string clientId, string authority, TokenCache userTokenCache)
        {
            _clientId = clientId;
            _userTokenCache = userTokenCache;
        }

        /// <summary>
        /// The user signed in interactively; null means the name of the environment's user.
        /// </summary>
        public static string LocalUserName { get; set; }

        public IEnumerable<IUser> Users => _userTokenCache.GetUsers();

        /// <summary>
        /// Signs in the local user at once, whatever the hint and behaviour, and caches the result
        /// under the authority.
        /// </summary>
        public Task<AuthenticationResult> AcquireTokenAsync(IEnumerable<string> scopes, string loginHint,
            UIBehavior behavior, string extraQueryParameters, IEnumerable<string> extraScopesToConsent,
            string authority, UIParent parent)
        {
            var user = new LocalUser(LocalUserName ?? Environment.UserName);

            var idClaims = new List<Claim>
            {
                new Claim(JwtRegisteredClaimNames.Sub, user.Name),
                new Claim(JwtRegisteredClaimNames.Name, user.Name)
            };

            var accessClaims = new List<Claim>(idClaims)
            {
                new Claim("scp", string.Join(" ", scopes))
            };

            var result = new AuthenticationResult(user, WriteToken(authority, idClaims), WriteToken(authority, accessClaims));
            _userTokenCache.Add(authority, result);

            return Task.FromResult(result);
        }

        /// <summary>
        /// Returns the cached result of the user under the authority, or fails with
        /// <see cref="MsalUiRequiredException"/> when there is none.
        /// </summary>
        public Task<AuthenticationResult> AcquireTokenSilentAsync(IEnumerable<string> scopes, IUser user,
            string authority, bool forceRefresh)
        {
            var result = _userTokenCache.Find(authority, user);
            if (result == null)
            {
                return Task.FromException<AuthenticationResult>(
                    new MsalUiRequiredException("no_tokens_found", "No token for this user and authority is in the cache."));
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Drops every cached result of the user.
        /// </summary>
        public void Remove(IUser user)
        {
            _userTokenCache.Remove(user);
        }

        /// <summary>
        /// An unsigned JWT issued by the authority for this client.
        /// </summary>
        private string WriteToken(string authority, IEnumerable<Claim> claims)
        {
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(authority, _clientId, claims));
        }
    }
}

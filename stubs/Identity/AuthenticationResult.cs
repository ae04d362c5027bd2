// Stand-in for the sign-in library (MSAL 1.x, Microsoft.Identity.Client), not a rebuilt identity
// service: the tokens are unsigned JWTs issued by the local sign-in.
namespace Microsoft.Identity.Client
{
    public sealed class AuthenticationResult
    {
        internal AuthenticationResult(IUser user, string idToken, string accessToken)
        {
            User = user;
            IdToken = idToken;
            AccessToken = accessToken;
        }

        public IUser User { get; }

        public string IdToken { get; }

        internal string AccessToken { get; }

        public string CreateAuthorizationHeader()
        {
            return "Bearer " + AccessToken;
        }
    }
}

// Stand-in for the sign-in library (MSAL 1.x, Microsoft.Identity.Client), not a rebuilt identity
// service: thrown by silent sign-in when the cache holds no token for the user and authority.
namespace Microsoft.Identity.Client
{
    public class MsalUiRequiredException : MsalException
    {
        internal MsalUiRequiredException(string errorCode, string errorMessage)
            : base(errorCode, errorMessage)
        {
        }
    }
}

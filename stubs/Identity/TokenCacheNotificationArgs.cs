// Stand-in for the sign-in library (MSAL 1.x, Microsoft.Identity.Client), not a rebuilt identity
// service. The callbacks read nothing from it, so it has no members.
namespace Microsoft.Identity.Client
{
    public sealed class TokenCacheNotificationArgs
    {
    }
}

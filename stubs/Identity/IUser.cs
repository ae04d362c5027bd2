// Stand-in for the sign-in library (MSAL 1.x, Microsoft.Identity.Client), not a rebuilt identity
// service. The callers only hold users and hand them back, so the interface has no members.
namespace Microsoft.Identity.Client
{
    public interface IUser
    {
    }
}

// Stand-in for the sign-in library (MSAL 1.x, Microsoft.Identity.Client), not a rebuilt identity
// service: the one kind of user it signs in, a local account known by its name.
namespace Microsoft.Identity.Client
{
    internal sealed class LocalUser : IUser
    {
        public LocalUser(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

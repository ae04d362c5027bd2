// Stand-in for the sign-in library (MSAL 1.x, Microsoft.Identity.Client), not a rebuilt identity
// service: the local sign-in asks nothing, so a behaviour carries nothing.
namespace Microsoft.Identity.Client
{
    public struct UIBehavior
    {
        public static readonly UIBehavior SelectAccount = new UIBehavior();

        public static readonly UIBehavior ForceLogin = new UIBehavior();
    }
}

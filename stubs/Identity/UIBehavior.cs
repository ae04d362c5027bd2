// Stand-in for the sign-in library (MSAL 1.x, Microsoft.Identity.Client), not a rebuilt identity
// service: the local sign-in asks nothing, so the behaviour only names the prompt.
namespace Microsoft.Identity.Client
{
    public struct UIBehavior
    {
        public static readonly UIBehavior SelectAccount = new UIBehavior("select_account");

        public static readonly UIBehavior ForceLogin = new UIBehavior("login");

        private readonly string _prompt;

        private UIBehavior(string prompt)
        {
            _prompt = prompt;
        }
    }
}

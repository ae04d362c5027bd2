// Stand-in for the sign-in library (MSAL 1.x, Microsoft.Identity.Client), not a rebuilt identity
// service: sign-in shows no window, so the owner window is not kept.
using System;

namespace Microsoft.Identity.Client
{
    public sealed class UIParent
    {
        public UIParent(IntPtr ownerWindow)
        {
        }
    }
}

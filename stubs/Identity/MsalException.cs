// Stand-in for the sign-in library (MSAL 1.x, Microsoft.Identity.Client), not a rebuilt identity
// service.
using System;

namespace Microsoft.Identity.Client
{
    public class MsalException : Exception
    {
        internal MsalException(string errorCode, string errorMessage)
            : base(errorMessage)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }
}

using System.Threading;
using System.Threading.Tasks;

namespace Gallabex.Authentication
{
    public interface IAuthenticationContext
    {
        string UserLogin { get; }

        /// <summary>
        /// AuthenticationContext returns null for either when no profile or name is known.
        /// </summary>
        string UserDisplayName { get; }

        Task<string> GetAuthorizationHeaderAsync(CancellationToken cancellationToken = default(CancellationToken));
    }
}

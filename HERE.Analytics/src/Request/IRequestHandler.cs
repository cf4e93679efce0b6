/*
 * Contract for making one asynchronous request from a Package, which the caller can cancel through
 * the given token.
 */
using System.Threading.Tasks;
using System.Threading;

using HERE.Analytics.Model;

namespace HERE.Analytics.Request
{
    internal interface IRequestHandler
    {
        Task MakeRequestAsync(Package package, CancellationToken cancellationToken);
    }
}

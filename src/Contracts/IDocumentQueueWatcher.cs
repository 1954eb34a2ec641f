/*
 * Contract for an asynchronous watch over the document queue that takes a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Calnorel.AlcoAgent.Proxy.Contracts
{
    public interface IDocumentQueueWatcher
    {
        Task WatchAsync(CancellationToken cancellationToken);
    }
}

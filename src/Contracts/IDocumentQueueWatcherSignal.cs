/*
 * Signal contract shaped like an event: set, reset, and a synchronous wait that takes a
 * cancellation token.
 */
using System.Threading;

namespace Calnorel.AlcoAgent.Proxy.Contracts
{
    public interface IDocumentQueueWatcherSignal
    {
        void Set();
        void Reset();
        void Wait(CancellationToken cancellationToken);
    }
}

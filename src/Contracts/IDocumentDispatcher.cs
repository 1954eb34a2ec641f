/*
 * Contract for passing a queued document's stream, its Egais type name and its record on for
 * dispatch, with a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Calnorel.AlcoAgent.Proxy.Domain;

namespace Calnorel.AlcoAgent.Proxy.Contracts
{
    public interface IDocumentDispatcher
    {
        Task DispatchAsync(Stream stream, string egaisDocumentTypeName, QueuedDocument document, CancellationToken cancellationToken);
    }
}

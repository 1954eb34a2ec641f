/*
 * Contract for a document queue. It enqueues a body stream with its type info and detection
 * result, dequeues by file name, and fetches the next stream with its record. The next-item result
 * is nullable, so callers must handle the no-value case.
 */
using Calnorel.AlcoAgent.Proxy.Contracts.DocumentDetection;
using Calnorel.AlcoAgent.Proxy.Domain;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Calnorel.AlcoAgent.Proxy.Contracts
{
    public interface IDocumentQueue
    {
        Task EnqueueAsync(Stream stream, DocumentTypeInfo documentTypeInfo, DocumentDetectionResult detectionResult);
        Task DequeueAsync(string fileName);
        Task<(Stream stream, QueuedDocument document)?> GetNextAsync(CancellationToken cancellationToken);
    }
}

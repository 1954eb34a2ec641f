/*
 * Persistence contract for queued document records. It adds records, removes them by file name,
 * reads the oldest available record or all of them, checks whether a record exists and stores a
 * server response. File name is the key the data context maps.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Calnorel.AlcoAgent.Proxy.Domain;
using Microsoft.EntityFrameworkCore;

namespace Calnorel.AlcoAgent.Proxy.Contracts
{
    public interface IDocumentQueueRepository
    {
        Task AddAsync(QueuedDocument document);
        Task RemoveAsync(string fileName);
        Task<QueuedDocument> GetOldestAvailableAsync(CancellationToken cancellationToken);
        Task<List<QueuedDocument>> GetAll();

        Task<bool> IsRecordAlreadyExist(QueuedDocument document);
        Task UpdateServerResponse(QueuedDocument document);
    }
}

/*
 * Persists intercepted documents as a repository record plus a stored file and hands them back for
 * sending. Enqueue and dequeue each run inside an async-flowing TransactionScope, so their
 * repository calls join one ambient transaction. GetNextAsync returns the oldest available record
 * together with a stream over its file, or null when none is available.
 */
using Calnorel.AlcoAgent.Proxy.Contracts;
using Calnorel.AlcoAgent.Proxy.Contracts.DocumentDetection;
using Calnorel.AlcoAgent.Proxy.Domain;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace Calnorel.AlcoAgent.Proxy.Services
{
    public class DocumentQueue : IDocumentQueue
    {
        private readonly IFileStorage _fileStorage;
        private readonly IDocumentQueueRepository _documentQueueRepository;

        public DocumentQueue(IFileStorage fileStorage, IDocumentQueueRepository documentQueueRepository)
        {
            _fileStorage = fileStorage;
            _documentQueueRepository = documentQueueRepository;
        }

        public async Task EnqueueAsync(Stream stream, DocumentTypeInfo documentTypeInfo, DocumentDetectionResult detectionResult)
        {
            // TransactionScopeAsyncFlowOption.Enabled is needed for the ambient transaction to
            // follow the awaits below.
            using var transaction = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled);
            var document = new QueuedDocument(documentTypeInfo.EgaisDocumentType, documentTypeInfo.ContentType, documentTypeInfo.IsIncoming);

            if (detectionResult.date is not null) { document.Date = detectionResult.date; }
            if (detectionResult.id is not null) { document.ID = detectionResult.id; }
            if (detectionResult.wbregid is not null) { document.WBRegId = detectionResult.wbregid; }

            // When the record already exists nothing is saved, yet the scope still completes, so
            // the call returns normally.
            if (!await _documentQueueRepository.IsRecordAlreadyExist(document))
            {

                var savedFile = await _fileStorage.SaveAsync(stream, true);
                // Only the file name is kept on the record; GetNextAsync and DequeueAsync pass
                // that name back to file storage.
                var filename = Path.GetFileName(savedFile);

                document.FileName = filename;

                await _documentQueueRepository.AddAsync(document);

            }
            transaction.Complete();

        }

        public async Task DequeueAsync(string fileName)
        {
            using var transaction = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled);

            await _documentQueueRepository.RemoveAsync(fileName);
            await _fileStorage.DeleteAsync(fileName);

            transaction.Complete();
        }

        public async Task<(Stream stream, QueuedDocument document)?> GetNextAsync(CancellationToken cancellationToken)
        {
            var document = await _documentQueueRepository.GetOldestAvailableAsync(cancellationToken);

            if (document is null)
            {
                return null;
            }
            var stream = _fileStorage.GetStream(document.FileName);
            return (stream, document);
        }
    }
}

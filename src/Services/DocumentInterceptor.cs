/*
 * Handles a captured request body. It asks the detector to recognise the body and drops it unless
 * detection succeeded. A recognised body is stored in the document queue as an incoming document,
 * and the queue watcher is then signalled so it can pick the document up.
 */
using Calnorel.AlcoAgent.Proxy.Contracts;
using System.Threading.Tasks;
using System.Transactions;

namespace Calnorel.AlcoAgent.Proxy.Services
{
    public class DocumentInterceptor : IDocumentInterceptor
    {
        private readonly IDocumentQueue _queue;
        private readonly IDocumentFilter _documentFilter;
        private readonly Contracts.DocumentDetection.IDocumentDetector _documentDetector;
        private readonly IDocumentQueueWatcherSignal _documentQueueWatcherSignal;
        private readonly LogService _logService;

        public DocumentInterceptor(IDocumentQueue queue,
                                    IDocumentFilter documentFilter,
                                    Contracts.DocumentDetection.IDocumentDetector documentDetector,
                                    IDocumentQueueWatcherSignal documentQueueWatcherSignal,
                                    LogService logService)
        {
            _queue = queue;
            _documentFilter = documentFilter;
            _documentDetector = documentDetector;
            _documentQueueWatcherSignal = documentQueueWatcherSignal;
            _logService = logService;
        }

        public async Task CaptureDocumentAsync(System.Uri requestUri, string contentType, System.IO.Stream stream)
        {
            await _logService.WriteLogAsync(this, "Документ перехвачен");
            var detectionResult = await _documentDetector.DetectTypeAsync(requestUri, stream);
            // A null result covers both an inactive filter and a URL or body that was not
            // recognised.
            if (detectionResult is null || !detectionResult.IsSuccess) { return; }

            var type = new DocumentTypeInfo(contentType, detectionResult.EgaisDocumentType, true);

            // Enqueueing comes before Set so that the watcher, once woken, finds the stored
            // record. The same stream can be reused here because the detector seeks it back to the
            // start after each content read.
            await _queue.EnqueueAsync(stream, type, detectionResult);
            _documentQueueWatcherSignal.Set();
            await _logService.WriteLogAsync(this, "DocumentQueueWatcherSignal активирован метод Set() ");
        }
    }
}

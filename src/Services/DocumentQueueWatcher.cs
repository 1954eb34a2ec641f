/*
 * Runs the background send loop. WatchAsync first prunes old queue rows, stored files and log
 * lines through StorageCleaningService and LogCleaningServices, then blocks on
 * IDocumentQueueWatcherSignal. Each time the signal is set, DispatchDocuments drains
 * IDocumentQueue, passing each document to IDocumentDispatcher and dequeuing it by file name only
 * after dispatch returns. The static isStarted flag guards the cleaning step while it runs.
 */
using Calnorel.AlcoAgent.Proxy.Contracts;
using System.Net.Http;
using Calnorel.AlcoAgent.Common;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;
using System;

namespace Calnorel.AlcoAgent.Proxy.Services;

internal class DocumentQueueWatcher : IDocumentQueueWatcher
{
        private readonly IDocumentQueue _queue;
        private readonly IDocumentDispatcher _dispatcher;
        private readonly IDocumentQueueWatcherSignal _signal;
        private readonly ILogger<DocumentQueueWatcher> _logger;
        private readonly LogCleaningServices _logCleaningService;
        private readonly StorageCleaningService _storageService;
        private readonly LogService _logService;
        /// <summary>
        /// Static, so the value is shared by every instance of the watcher.
        /// </summary>
        private static bool isStarted = false;

    public DocumentQueueWatcher(
        IDocumentQueue queue,
        IDocumentDispatcher dispatcher,
        IDocumentQueueWatcherSignal signal,
        ILogger<DocumentQueueWatcher> logger,
        LogCleaningServices logCleaningService,
        StorageCleaningService storageService,
        LogService logService
        
      )
    {
        _queue = queue;
        _dispatcher = dispatcher;
        _signal = signal;
        _logger = logger;
        _logCleaningService = logCleaningService;
        _storageService = storageService;
        _logService = logService;
    }

    //в связке с AddAsync метод WatchAsync долен
    // запускать таску DispatchDocuments а так же запускать таску Cleaning
    public async Task WatchAsync(CancellationToken cancellationToken)
    {
        await _logService.WriteLogAsync(this, string.Empty);

        if (!isStarted)

        {
            isStarted = true;
            // Cleaning is awaited before the send loop starts; if it fails, the loop starts all the
            // same. StartCleaningTask clears the flag again when it succeeds, so it runs on each
            // WatchAsync call.
            try
            {
                await StartCleaningTask(_logCleaningService, _storageService);
            }
            catch (Exception e)
            {
                await _logService.WriteExceptionAsync(this, "Exception сработал при очистке : Message: " + e.Message +
                " StackTrace: " + e.StackTrace);
            }
        }
        _logger.LogInformation("DocumentQueueWatcher is waiting for a signal");
        // The loop runs on a thread-pool thread because _signal.Wait blocks synchronously.
        // Cancellation during the wait makes Wait throw OperationCanceledException, which ends the
        // loop and surfaces from this await rather than through the while check.
        await Task.Run(async () =>
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                _signal.Wait(cancellationToken);
                // Reset comes right after waking, so the next Wait blocks until another Set.
                // Documents added in the meantime are still sent, because DispatchDocuments keeps
                // reading until the queue yields nothing.
                _signal.Reset();
                _logger.LogInformation("Sending queued documents");
               
                await DispatchDocuments(cancellationToken);
            }
        }, cancellationToken);
    }


    // Вызываются методы DocumentDispatcher по типам документов 
    // реализованы методы отлова ошибок
    private async Task DispatchDocuments(CancellationToken cancellationToken)
    {
        try
        {
            await _logService.WriteLogAsync(this,string.Empty);

            // The deconstruction pattern does not match a null result, which ends the loop once
            // GetNextAsync has nothing left.
            while (await _queue.GetNextAsync(cancellationToken) is var (stream, queuedDocument))
            {
                await _dispatcher.DispatchAsync(stream, queuedDocument.EgaisDocumentType, queuedDocument, cancellationToken);
                // Dequeue follows only a dispatch that returned. If DispatchAsync throws, the
                // document stays queued and draining stops until the next signal.
                await _queue.DequeueAsync(queuedDocument.FileName);
            }
        }
        catch (Exception e) when (e is HttpRequestException or InvalidOperationException)
        {
            _logger.LogError(e, "An error occured while sending the document to the server");

            await _logService.WriteExceptionAsync(this, "Exception сработал : e is HttpRequestException or InvalidOperationException"+ "   Message: " + e.Message +
            " StackTrace: " + e.StackTrace);
        }
        catch (Exception genE)
        {
            await _logService.WriteExceptionAsync(this, "Exception сработал : общий Exception " + "genE Message: " + genE.Message +
                         " StackTrace: " + genE.StackTrace);
        }
        
    }
    private async Task StartCleaningTask(LogCleaningServices logService, StorageCleaningService storageService)
    {
        // The date is today's local midnight, so the retention cut-offs are measured from the
        // start of the day, not from the current moment.
        var currentDate = DateTime.Now.Date;

        await storageService.DeleteAllRecords(currentDate);

        await logService.DeleteAllLines(currentDate);
        
        isStarted = false;
    }
}

/*
 * Wraps a ManualResetEventSlim, created unsignaled, as the wake-up signal that
 * DocumentQueueWatcher waits on and resets. Set releases a waiting watcher and stays in effect
 * until Reset.
 */
using System.Threading.Channels;
using System.Threading;
using Calnorel.AlcoAgent.Proxy.Contracts;

namespace Calnorel.AlcoAgent.Proxy.Services;

    internal class DocumentQueueWatcherSignal: IDocumentQueueWatcherSignal
    {
        private readonly ManualResetEventSlim _resetEvent;

        public DocumentQueueWatcherSignal()
        {
            _resetEvent = new ManualResetEventSlim();
        }

        public void Set()
        {
            _resetEvent.Set();
        }

        public void Reset()
        {
            _resetEvent.Reset();
        }

        public void Wait(CancellationToken cancellationToken)
        {
            _resetEvent.Wait(cancellationToken);
        }
    }

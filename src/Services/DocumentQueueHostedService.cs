/*
 * Runs the document queue watcher for the life of the host and logs its start and stop.
 */
using Calnorel.AlcoAgent.Proxy.Contracts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Calnorel.AlcoAgent.Proxy.Services
{
    public class DocumentQueueHostedService : BackgroundService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<DocumentQueueHostedService> _logger;
        private readonly LogService _logService;

        public DocumentQueueHostedService(IServiceProvider serviceProvider,
                                            ILogger<DocumentQueueHostedService> logger,
                                            LogService logService)
        {
            _serviceProvider = serviceProvider;
            _logger = logger;
            _logService = logService;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            await _logService.WriteLogAsync(this, string.Empty);
            _logger.LogInformation("Creating document watcher");
            // The watcher is registered as scoped while this service is a singleton, so the
            // watcher is resolved from a scope created here. That scope and its scoped
            // dependencies live until WatchAsync returns.
            using var scope = _serviceProvider.CreateScope();
            var watcher = scope.ServiceProvider.GetRequiredService<IDocumentQueueWatcher>();
            await watcher.WatchAsync(stoppingToken);
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            await _logService.WriteLogAsync(this, string.Empty);
            _logger.LogInformation("Stopping document watcher");
            // The base implementation cancels stoppingToken, which is how WatchAsync is told to
            // end, and then waits for ExecuteAsync until the given token fires.
            await base.StopAsync(cancellationToken);
        }
    }
}

/*
 * Sends a queued document's body by HTTP POST to the configured BaseAddress, logs the response,
 * and on a success status records the server response for that document through the repository. A
 * failing status is logged and then raised as an HttpRequestException by EnsureSuccessStatusCode.
 */
using Calnorel.AlcoAgent.Common;
using Calnorel.AlcoAgent.Proxy.Contracts;
using Calnorel.AlcoAgent.Proxy.Domain;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Calnorel.AlcoAgent.Proxy.Services
{
    public class DocumentDispatcher : IDocumentDispatcher
    {
        private readonly HttpClient _httpClient;
        private readonly ConfigurationGeneralData _options;
        private readonly IDocumentQueueRepository _repository;
        private readonly LogService _logService;

        public DocumentDispatcher(HttpClient httpClient, IOptions<ConfigurationGeneralData> options, IDocumentQueueRepository repository, LogService logService)
        {
            _httpClient = httpClient;
            _options = options.Value;
            _repository = repository;
            _logService = logService;
        }

        public async Task DispatchAsync(Stream stream, string egaisDocumentTypeName, QueuedDocument document, CancellationToken cancellationToken)
        {

            var url = "http://" + _options.BaseAddress;
            var builder = new UriBuilder(url);
            builder.Path = builder.Path ?? string.Empty;
            await _logService.WriteDispDestAsync(this, builder.Path);


            // The content sends the caller's stream from its current position, and disposing the
            // content at the end of the method disposes that stream too.
            using var content = new StreamContent(stream);

            using var responseMessage = await _httpClient.PostAsync(builder.ToString(), content, cancellationToken);
            await _logService.WriteLogAsync(this, "Документ отправлен на BaseAddress : " + url);
            var responseContent = await responseMessage.Content.ReadAsStringAsync(cancellationToken);
            if (responseMessage.IsSuccessStatusCode)
            {
                await _logService.WriteResponseLogAsync(this, $"Ответ:Headers : {responseMessage.Headers} / Ответ:Content : {responseContent}");
                await _repository.UpdateServerResponse(document);
            }
            else
            {
                await _logService.WriteResponseLogAsync(this, $" StatusCode: {responseMessage.StatusCode} / Ответ:Headers : {responseMessage.Headers} / Ответ:Content : {responseContent}");
            }

            // This runs after both log branches, so the response is always logged before a failure
            // status becomes an exception.
            responseMessage.EnsureSuccessStatusCode();
        }
    }
}

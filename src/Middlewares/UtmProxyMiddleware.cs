/*
 * Forwards each request it receives to the configured host with HttpClient and writes the reply
 * back. Reply headers and status are copied before the body. For replies with a status below 300
 * and a media type, the body stream goes to the document interceptor before the client copy.
 */
using Calnorel.AlcoAgent.Proxy.Contracts;
using Calnorel.AlcoAgent.Proxy.Extensions;
using Calnorel.AlcoAgent.Proxy.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Calnorel.AlcoAgent.Common;

namespace Calnorel.AlcoAgent.Proxy.Middlewares
{
    /// <summary>
    /// Terminal middleware. It never calls the next delegate, so every request that reaches it,
    /// that is every request no controller answered, is forwarded to the target host.
    /// </summary>
    public class UtmProxyMiddleware
    {
        // Если код ответа ниже этого значения, то считаем, что запрос обработан успешно
        const int SuccessfulHttpCode = 300;
        readonly IHttpClientFactory _httpClientFactory;
        private readonly LogService _logService;
        private string TargetHost = "";

        public UtmProxyMiddleware(
            RequestDelegate next,
            IHttpClientFactory httpClientFactory,
            LogService logService,
            IOptions<ConfigurationGeneralData> general)
        {
            _httpClientFactory = httpClientFactory;
            TargetHost = $"http://{general.Value.UTMadress}";
            _logService = logService;
            _logService.WriteLog(DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + " / класс UtmProxyMiddleware / " +
                                 "Активация");
            _logService.WriteLog(DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + " / класс UtmProxyMiddleware  / " +
                                 "TargetHost : " + TargetHost);
        }

        public async Task InvokeAsync(HttpContext context, IDocumentInterceptor documentInterceptor)
        {
            var request = context.Request;
            var response = context.Response;

            var targetUrl = $"{TargetHost}{request.Path.Value}{request.QueryString.Value}";
            await _logService.WriteLogAsync(this, "targetUrl : " + targetUrl);

            var httpClient = _httpClientFactory.CreateClient();
            // The incoming body stream is handed over without buffering and is read while the
            // request is sent.
            var httpRequestMessage = new HttpRequestMessage
            {
                Content = new StreamContent(request.Body),
                Method = new HttpMethod(request.Method),
                RequestUri = new Uri(targetUrl)
            };

            request.PropagateHeadersTo(httpRequestMessage);

            var responseMessage = await httpClient.SendAsync(httpRequestMessage);
            // Headers and status must be set before anything is written to the body, because they
            // cannot change once the response has started.
            responseMessage.PropagateHeadersTo(response);

            var responseStream = await responseMessage.Content.ReadAsStreamAsync();

            // Codes 100 through 299 start capture. Redirects and errors are only relayed.
            if (responseMessage.StatusCode < (System.Net.HttpStatusCode)SuccessfulHttpCode)
            {
                await _logService.WriteLogAsync(this, "Активирован перехват документов");
                // MediaType drops parameters, so application/xml; charset=utf-8 becomes
                // application/xml. With no Content-Type header, capture is skipped.
                var contentType = responseMessage.Content.Headers.ContentType?.MediaType;
                if (contentType != null)
                {
                    // The interceptor reads the same stream that is copied next, so the copy
                    // starts at the position it leaves.
                    await documentInterceptor.CaptureDocumentAsync(httpRequestMessage.RequestUri, contentType, responseStream);
                }
            }

            await responseStream.CopyToAsync(response.Body);
        }

    }

    /// <summary>
    /// Registers the proxy in the pipeline, after the endpoints. Anything registered after it never
    /// runs.
    /// </summary>
    public static class UtmProxyMiddlewareExtensions
    {
        public static IApplicationBuilder UseUtmProxy(
            this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<UtmProxyMiddleware>();
        }
    }
}

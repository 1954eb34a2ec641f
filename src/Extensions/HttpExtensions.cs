/*
 * Copies headers between the ASP.NET Core request and response and the HttpClient messages used to
 * forward them, and carries the status code back.
 */
using Microsoft.AspNetCore.Http;
using System.Linq;
using System.Net.Http;

namespace Calnorel.AlcoAgent.Proxy.Extensions
{
    public static class HttpExtensions
    {
        public static void PropagateHeadersTo(this HttpRequest request, HttpRequestMessage httpRequestMessage)
        {
            // Content-Type and Content-Length must go on the content headers instead, because
            // HttpRequestMessage.Headers throws when given a content header name.
            var httpRequestHeaders = request.Headers.SkipContentHeaders().Select(header => (name: header.Key, values: header.Value.ToArray()));
            foreach (var (name, values) in httpRequestHeaders)
                httpRequestMessage.Headers.Add(name, values);

            var httpRequestContentHeaders = request.Headers.TakeContentHeaders().Select(header => (name: header.Key, values: header.Value.ToArray()));
            // The null-conditional operator skips content headers when the message carries no
            // content.
            foreach (var (name, values) in httpRequestContentHeaders)
                httpRequestMessage.Content?.Headers.Add(name, values);
        }

        public static void PropagateHeadersTo(this HttpResponseMessage responseMessage, HttpResponse response)
        {
            // Response and content headers are merged into one set. Chunked Transfer-Encoding is
            // dropped because this server writes the body itself with its own framing.
            var httpResponseHeaders = responseMessage.Headers.Concat(responseMessage.Content.Headers)
                .Select(header => (name: header.Key, values: header.Value.ToArray())).SkipTransferEncodingChunked();

            foreach (var (name, values) in httpResponseHeaders)
                response.Headers.Add(name, new Microsoft.Extensions.Primitives.StringValues(values));

            response.StatusCode = (int)responseMessage.StatusCode;
        }
    }
}

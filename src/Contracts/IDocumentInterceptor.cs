/*
 * Contract that receives a response body stream together with its request address and media type.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Calnorel.AlcoAgent.Proxy.Contracts
{
    public interface IDocumentInterceptor
    {
        Task CaptureDocumentAsync(Uri requestUri, string contentType, Stream stream);
    }
}

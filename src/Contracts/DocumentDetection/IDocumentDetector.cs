/*
 * Declares an asynchronous contract that classifies a document from its URI and content stream.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Calnorel.AlcoAgent.Proxy.Contracts.DocumentDetection;

public interface IDocumentDetector
{
    Task<DocumentDetectionResult> DetectTypeAsync(Uri uri, Stream contentStream);
}

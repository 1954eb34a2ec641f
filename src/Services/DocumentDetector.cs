/*
 * Recognises a UTM document from the request URL and XML body, but only while the General filter
 * setting is active. The first configured pattern whose DocumentType occurs in the URL is chosen.
 * The body is then saved under a random name, and the number after the type in the URL becomes the
 * document number. Each configured XML element is read from the body into the result property
 * named by its paired database parameter. The result is marked successful only when it has a type,
 * a positive number and at least one of id, date or wbregid; in every other case null is returned.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Calnorel.AlcoAgent.Common;
using Calnorel.AlcoAgent.Proxy.Contracts.DocumentDetection;
using Calnorel.AlcoAgent.Proxy.Contracts;
using System.Xml;

namespace Calnorel.AlcoAgent.Proxy.Services
{
    public class DocumentDetector : IDocumentDetector
    {
        private readonly IFileStorage _fileStorage;
        private readonly LogService _logService;
        private readonly ConfigurationGeneralData generalData;
        private readonly ConfigurationDocPatternsData docPatternsData;


        public DocumentDetector(IFileStorage fileStorage,
                                LogService logService,
                                IOptions<ConfigurationGeneralData> general,
                                IOptions<ConfigurationDocPatternsData> docPatterns)
        {
            _fileStorage = fileStorage;
            _logService = logService;
            generalData = general.Value;
            docPatternsData = docPatterns.Value;
        }

        public async Task<DocumentDetectionResult> DetectTypeAsync(Uri uri, Stream contentStream)
        {
            // When the filter is not active every request yields null, which the interceptor
            // treats as nothing to capture.
            if (generalData.filter == Status.active)
            {
                await _logService.WriteAllUrlsAsync(this, $"Url : {uri}");
                return await TryGetDocumentTypeByUrl(uri, contentStream);
            }
            return null;
        }
        private async Task<DocumentDetectionResult> TryGetDocumentTypeByUrl(Uri url, Stream stream)
        {
            var documentTypes = docPatternsData.DocumentPatterns;

            for (int i = 0; i < documentTypes.Count; i++)
            {
                var docPatternData = documentTypes[i];

                var documentType = docPatternData.DocumentType;

                // This is a plain substring test, so a type name contained in a longer one matches
                // whichever pattern comes first in the list.
                if (url.AbsoluteUri.Contains(documentType))
                {
                    var fileName = Path.GetRandomFileName() + documentType;
                    await _fileStorage.SaveAsyncByUrl(stream, fileName);
                    await _logService.WriteRecByUrlAsync(this, $"распознан документ по урлу / {url} / filename : {fileName}");

                    // Takes the digits after the type and a slash: a URL ending in WayBill_v4/123
                    // with type WayBill_v4 gives 123. With no match the number stays 0, which
                    // fails the success check below. A digit run beyond int range makes int.Parse
                    // throw.
                    var match = Regex.Match(url.ToString(), documentType + @"\/(\d+)");
                    var utmDocumentNumber = match.Success ? int.Parse(match.Groups[1].Value) : 0;
                    var result = new DocumentDetectionResult
                    {
                        EgaisDocumentType = documentType,
                        UtmDocumentNumber = utmDocumentNumber,
                    };
                    // databaseParameterList and xmlParameterList are paired by index, so
                    // xmlParameterList needs at least as many entries; each pair reads one element
                    // value from the body.
                    for (int j = 0; j < docPatternData.databaseParameterList.Count; j++)
                    {
                        var databaseParameter = docPatternData.databaseParameterList[j];

                        var valueRecog = await RecogByContentUniversal(stream, docPatternData.xmlParameterList[j], documentType, fileName);

                        // The name comparison is case-sensitive and the value is a string, so the
                        // matching property must accept a string; a parameter that matches no
                        // property is read but dropped.
                        foreach (var property in result.GetType().GetProperties())
                        {
                            if (property.Name == databaseParameter)
                            {
                                property.SetValue(result, valueRecog);
                            }
                        }
                    }
                    if (result.EgaisDocumentType is not null && result.UtmDocumentNumber > 0)
                    {
                        if (result.id is not null || result.date is not null || result.wbregid is not null)
                        {
                            result.IsSuccess = true;
                            return result;
                        }
                    }
                    // A URL match that fails the checks returns null at once, and later patterns
                    // are not tried.
                    return null;
                }
            }
            return null;
        }

        private async Task<string> RecogByContentUniversal(Stream contentStream, string XMLpattern, string documentType, string fileName)
        {
            string value = null;
            var count = 0;
            using var reader = XmlReader.Create(contentStream, new XmlReaderSettings() { Async = true });
            try
            {
                while (await reader.ReadAsync())
                {
                    // Only the first element that matches is read; the loop then just drains the
                    // rest of the document. Without a matching element the value stays null.
                    if (count < 1 && reader.ReadToFollowing(XMLpattern))
                    {
                        await reader.ReadAsync();
                        value = reader.Value;
                    }
                    count++;
                }
            }
            finally
            {
                // Rewinding in finally lets the next parameter read, and the caller's later
                // enqueue, start from the first byte even when parsing throws.
                contentStream.Seek(0, SeekOrigin.Begin);
            }
            await _logService.WriteRecByContentAsync(this, $" тип документа : {documentType} /  паттерн {XMLpattern} распознан / значение параметра : {value} / filename : {fileName}");
            return value;
        }
    }
}

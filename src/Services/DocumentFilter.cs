/*
 * Answers whether a document type name equals any configured DocumentType pattern, ignoring case
 * under the invariant culture; an empty pattern list gives false.
 */
using Calnorel.AlcoAgent.Common;
using Microsoft.Extensions.Options;
using System;
using System.Linq;

namespace Calnorel.AlcoAgent.Proxy.Services
{
    public class DocumentFilter : Contracts.IDocumentFilter
    {
        private readonly IOptions<ConfigurationDocPatternsData> _options;

        public DocumentFilter(IOptions<ConfigurationDocPatternsData> options)
        {
            _options = options;
        }

        public bool IsSupported(string egaisDocumentType)
        {
            // A null type matches only a pattern whose DocumentType is also null.
            return _options.Value.DocumentPatterns.Any(type => string.Equals(egaisDocumentType, type.DocumentType, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}

/*
 * Header filters used when copying headers between the incoming request, the forwarded request and
 * the response. Content headers are matched by their upper-cased name against a fixed set of two
 * names.
 */
using Microsoft.Extensions.Primitives;
using System.Collections.Generic;
using System.Linq;

namespace Calnorel.AlcoAgent.Proxy.Extensions
{
    public static class HeaderExtensions
    {
        /// <summary>
        /// Only these two names count as content headers. Other Content-* names pass through with
        /// the general headers.
        /// </summary>
        static readonly IEnumerable<string> ContentHeaders = new[] { "CONTENT-TYPE", "CONTENT-LENGTH" };

        public static IEnumerable<(string name, string[] values)> SkipTransferEncodingChunked(this IEnumerable<(string name, string[] values)> headers)
        {
            // Drops a Transfer-Encoding header when any of its values is chunked, ignoring case.
            // For example, values gzip and chunked drop the header, while gzip alone keeps it.
            return headers.Where(header => header.name.ToUpperInvariant() != "TRANSFER-ENCODING" || !header.values.Any(val => val.ToUpperInvariant() == "CHUNKED"));
        }

        public static IEnumerable<KeyValuePair<string, StringValues>> SkipContentHeaders(this IEnumerable<KeyValuePair<string, StringValues>> headers)
        {
            return headers.Where(header => ContentHeaders.All(name => name != header.Key.ToUpperInvariant()));
        }

        public static IEnumerable<KeyValuePair<string, StringValues>> TakeContentHeaders(this IEnumerable<KeyValuePair<string, StringValues>> headers)
        {
            return headers.Where(header => ContentHeaders.Any(name => name == header.Key.ToUpperInvariant()));
        }
    }
}

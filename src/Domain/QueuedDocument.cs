/*
 * Queue record for one captured document, persisted with its file name as the key. One constructor
 * takes an explicit name and the other generates a random one. Both stamp the creation time in
 * UTC, and the remaining fields are set afterwards through setters.
 */
using System;
using System.IO;

namespace Calnorel.AlcoAgent.Proxy.Domain
{
    public class QueuedDocument
    {
        public string FileName { get; set; }
        public string EgaisDocumentType { get; set; }
        public string ContentType { get; set; }
        public bool IsIncoming { get; set; }
        public DateTime CreatedOn { get; set; }
        public string Date { get; set; }
        public string ID { get; set; }
        public string WBRegId { get; set; }
        /// <summary>
        /// Nullable, so a record with no stored server response is distinguishable from one that
        /// holds a code.
        /// </summary>
        public int? ServerResponse { get; set; }


        public QueuedDocument(string fileName, string egaisDocumentType, string contentType, bool isIncoming)
        {
            // Rejects null, empty and whitespace-only names, because the name serves as the
            // record's key.
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("File name should not be null or empty", nameof(fileName));

            FileName = fileName;
            EgaisDocumentType = egaisDocumentType;
            ContentType = contentType;
            IsIncoming = isIncoming;
            CreatedOn = DateTime.UtcNow;
        }

        /// <summary>
        /// Path.GetRandomFileName supplies a random name, which the chained constructor then
        /// validates like any other name.
        /// </summary>
        public QueuedDocument(string egaisDocumentType, string contentType, bool isIncoming) : this(Path.GetRandomFileName(), egaisDocumentType, contentType, isIncoming)
        {

        }
    }
}

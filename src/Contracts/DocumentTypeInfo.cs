/*
 * Bundles a content type, an Egais document type name and an incoming flag. The constructor copies
 * the three arguments unchanged, and the setters allow later edits.
 */
namespace Calnorel.AlcoAgent.Proxy.Contracts
{
    public class DocumentTypeInfo
    {
        public DocumentTypeInfo(string contentType, string egaisDocumentType, bool isIncoming)
        {
            ContentType = contentType;
            EgaisDocumentType = egaisDocumentType;
            IsIncoming = isIncoming;
        }

        public string ContentType { get; set; }
        public string EgaisDocumentType { get; set; }

        public bool IsIncoming { get; set; }
    }
}

/*
 * Plain data filled in by document detection, with a success flag. The internal derived class at
 * the end adds no members and differs from its base only by its type.
 */
namespace Calnorel.AlcoAgent.Proxy.Contracts.DocumentDetection
{
    public class DocumentDetectionResult
    {
        public string EgaisDocumentType { get; set; } = string.Empty;
        public int UtmDocumentNumber { get; set; }
        public string id { get; set; }
        public string date { get; set; }
        public string wbregid { get; set; }
        public bool IsSuccess { get; set; }
    }

    class UnknownDocumentDetectionResult : DocumentDetectionResult
    {

    }
}

namespace Calnorel.AlcoAgent.Proxy.Domain
{
    /// <summary>
    /// A document type to recognise in UTM's URLs. databaseParameterList names the
    /// DocumentDetectionResult property filled from the XML element at the same index of
    /// xmlParameterList.
    /// </summary>
    public class DocumentPattern
    {
        public string DocumentType { get; set; }
        public List<string> databaseParameterList { get; set; } = new List<string>();
        public List<string> xmlParameterList { get; set; } = new List<string>();
    }
}

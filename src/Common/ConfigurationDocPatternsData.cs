using Calnorel.AlcoAgent.Proxy.Domain;

namespace Calnorel.AlcoAgent.Common
{
    /// <summary>
    /// Section "DocPatterns" of Config.ini.
    /// </summary>
    public class ConfigurationDocPatternsData
    {
        public List<DocumentPattern> DocumentPatterns { get; set; } = new List<DocumentPattern>();
    }
}

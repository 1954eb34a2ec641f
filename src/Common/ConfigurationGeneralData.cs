/*
 * Typed holder for Config.ini's General section: two address strings, the agent's port as a long,
 * and three Status switches.
 */
namespace Calnorel.AlcoAgent.Common
{
    /// <summary>
    /// Section "General" of Config.ini.
    /// </summary>
    public class ConfigurationGeneralData
    {
        public string UTMadress { get; set; }
        public long AgentPort { get; set; }
        public string BaseAddress { get; set; }
        public Status filter { get; set; }
        public Status delete_request_files { get; set; }
        public Status delete_base_records { get; set; }
    }
}

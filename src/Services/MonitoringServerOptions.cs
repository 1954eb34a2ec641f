/*
 * Settings for a monitoring server: a base address and named endpoints, each listing types, with
 * SupportedEgaisTypes giving every listed type once.
 */
namespace Calnorel.AlcoAgent.Proxy.Services
{
    public class MonitoringServerOptions
    {
        public const string Name = "MonitoringServer";

        public string BaseAddress { get; set; } = String.Empty;
        public IReadOnlyDictionary<string, string[]> Endpoints { get; set; } = new Dictionary<string, string[]>();

        public IEnumerable<string> SupportedEgaisTypes =>
            Endpoints.SelectMany(endpoint => endpoint.Value).Distinct();
    }
}

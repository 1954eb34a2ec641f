/*
 * Runs the agent as a Windows service whose settings come from Config.ini, and starts an ASP.NET
 * Core web host, configured by Startup, that listens on the loopback address at the configured
 * port.
 */
using Calnorel.AlcoAgent.Common;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using System.Net;

namespace Calnorel.AlcoAgent.Proxy
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseWindowsService()
                .ConfigureAppConfiguration(
                config =>
                    {
                        // optional is false, so a missing Config.ini stops startup; reloadOnChange
                        // is true, so edits to the file are picked up while the host runs.
                        config.AddIniFile("Config.ini", false, true);
                    }
                )
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>()
                    .ConfigureKestrel((webHostContext, serverOptions) =>
                    {
                        var configuration = webHostContext.Configuration.GetSection("General").Get<ConfigurationGeneralData>();

                        // Without a General section no endpoint is added here and Kestrel keeps
                        // its default bindings.
                        if (configuration is not null)
                        {
                            serverOptions.Listen(new IPEndPoint(IPAddress.Loopback, (int)configuration.AgentPort));
                        }
                    });
                });
    }
}

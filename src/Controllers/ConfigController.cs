/*
 * Exposes the running assembly's file version through HTTP GET at api/Config, parsed into a
 * Version object.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System.Diagnostics;
using System.Reflection;

namespace Calnorel.AlcoAgent.Proxy.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ConfigController : ControllerBase
    {
        [HttpGet]
        public System.Version GetVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(assembly.Location);

            return System.Version.Parse(info.FileVersion);
        }
    }
}

/*
 * Host extension that returns the same host untouched, so it can sit in a startup call chain
 * without changing anything.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Calnorel.AlcoAgent.Proxy.Data;

namespace Calnorel.AlcoAgent.Proxy.Extensions
{
    public static class DatabaseInitExtensions
    {
        public static IHost InitDatabase(this IHost host)
        {
            return host;
        }
    }
}

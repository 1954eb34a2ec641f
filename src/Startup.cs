/*
 * Registers the agent's services and HTTP pipeline. Settings are bound from the General,
 * DocPatterns and Storages sections. Request-handling services are scoped, while the log service,
 * the watcher signal and the queue hosted service are single instances shared by every scope. The
 * document database is a SQLite file in the application base directory.
 */
using Calnorel.AlcoAgent.Common;
using Calnorel.AlcoAgent.Proxy.Contracts;
using Calnorel.AlcoAgent.Proxy.Contracts.DocumentDetection;
using Calnorel.AlcoAgent.Proxy.Data;
using Calnorel.AlcoAgent.Proxy.Middlewares;
using Calnorel.AlcoAgent.Proxy.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using System;
using System.IO;

namespace Calnorel.AlcoAgent.Proxy
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        private IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {

            // Binding these sections lets DocumentDetector, DocumentFilter and DocumentDispatcher
            // receive them through IOptions.
            services.Configure<ConfigurationGeneralData>(Configuration.GetSection("General"));
            services.Configure<ConfigurationDocPatternsData>(Configuration.GetSection("DocPatterns"));
            services.Configure<ConfigurationStoragesData>(Configuration.GetSection("Storages"));



            services.AddHttpClient();
            services.AddControllers();

            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo { Title = "Calnorel.AlcoAgent.Proxy", Version = "v1" });
            });

            // This folder is passed to LogService and is also used below to build the database
            // path.
            var pathToFolder = AppDomain.CurrentDomain.BaseDirectory;

            services.AddSingleton(new LogService(pathToFolder));

            services.AddScoped<IDocumentInterceptor, DocumentInterceptor>();
            services.AddScoped<IDocumentQueue, DocumentQueue>();
            services.AddScoped<IFileStorage, FileStorage>();
            services.AddScoped<IDocumentQueueRepository, DocumentQueueRepository>();
            services.AddScoped<IDocumentFilter, DocumentFilter>();
            services.AddScoped<IDocumentDetector, DocumentDetector>();
            services.AddScoped<IDocumentDispatcher, DocumentDispatcher>();
            services.AddScoped<IDocumentQueueWatcher, DocumentQueueWatcher>();
            // A single signal instance is what lets the interceptor, resolved per request, wake
            // the watcher that runs in the hosted service's own scope.
            services.AddSingleton<IDocumentQueueWatcherSignal, DocumentQueueWatcherSignal>();
            services.AddScoped<StorageCleaningService>();
            services.AddScoped<LogCleaningServices>();

            services.AddDbContext<AgentDataContext>((serviceProvider, opt) =>
            {
                var options = serviceProvider.GetService<IOptions<ConfigurationStoragesData>>();

                // databaseName comes from the Storages section; if it is null, Path.Combine throws
                // when the context is first created.
                opt.UseSqlite($"Data Source={Path.Combine(pathToFolder, options.Value.databaseName)}");
                opt.ConfigureWarnings(builder =>
                {
                    // DocumentQueue wraps repository work in a TransactionScope, so EF raises this
                    // warning, and here it is set to be logged.
                    builder.Log(RelationalEventId.AmbientTransactionWarning);

                });
            });


            services.AddDatabaseDeveloperPageExceptionFilter();

            // The singleton is registered first and AddHostedService then resolves it, so the host
            // runs the same instance that other services can inject.
            services.AddSingleton<DocumentQueueHostedService>();
            services.AddHostedService(provider => provider.GetRequiredService<DocumentQueueHostedService>());
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
                app.UseSwagger();
                app.UseSwaggerUI(c => c.SwaggerEndpoint("/swagger/v1/swagger.json", "Calnorel.AlcoAgent.Proxy v1"));
            }
            else
            {
                app.UseExceptionHandler("/Error");

                app.UseHsts();
            }

            app.UseRouting();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });

            // This runs after the endpoints, so a request that matches a controller is answered
            // by it and every other request is forwarded to UTM.
            app.UseUtmProxy();
        }
    }
}

/*
 * Runs the real agent host from Program.CreateHostBuilder inside the test process, with in-process
 * loopback servers standing in for UTM and the monitoring server. StartAsync picks free ports and
 * writes a copy of the build folder's Config.ini, pointing at those servers, into a fresh
 * temporary content root. It then runs an optional hook, starts the host and waits until Log.txt
 * shows one more queue watcher start. AnswerAsUtm records every request in UtmRequests and answers
 * from a small fixed table, while the monitoring handler queues each body in Received. Log files
 * and the database sit in the build folder, shared by every agent in the process, and DisposeAsync
 * removes the database and the root.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Calnorel.AlcoAgent.Proxy.Data;
using Calnorel.AlcoAgent.Proxy.Domain;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Xunit;

// The agent shares its log files and the static watcher flag between hosts in one process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calnorel.AlcoAgent.Proxy.Tests;

/// <summary>
/// What a loopback UTM received.
/// </summary>
public record UtmRequest(string Method, string PathAndQuery, string ContentType, long? ContentLength, string Header, string Body);

/// <summary>
/// A server on 127.0.0.1 that answers every request with the handler.
/// </summary>
public sealed class LoopbackServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    public LoopbackServer(RequestDelegate handler, int port = 0)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        _app = builder.Build();
        _app.Urls.Add($"http://127.0.0.1:{port}");
        _app.Run(handler);
        _app.StartAsync().GetAwaiter().GetResult();
        Address = new Uri(_app.Urls.First()).Authority;
    }

    public string Address { get; }

    public ValueTask DisposeAsync() => _app.DisposeAsync();
}

/// <summary>
/// The agent as Program starts it, with the shipped Config.ini pointed at a temporary content root,
/// a loopback UTM and a loopback monitoring server.
/// </summary>
public sealed class Agent : IAsyncDisposable
{
    public const string WayBill = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns:Documents xmlns:ns=\"urn:ns\" xmlns:wb=\"urn:wb\"><ns:Document><wb:Header><wb:NUMBER>WB-1</wb:NUMBER><wb:Date>2026-12-01</wb:Date></wb:Header></ns:Document></ns:Documents>";
    public const string NotFound = "<error>not found</error>";
    public const string RegInfo = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns:Documents xmlns:ns=\"urn:ns\" xmlns:wbr=\"urn:wbr\"><wbr:Header><wbr:WBRegId>TTN-1</wbr:WBRegId></wbr:Header></ns:Documents>";

    // UTM's documents; "/chunked" paths are answered without Content-Length, "/untyped" ones
    // without Content-Type.
    private static readonly Dictionary<string, string> Documents = new()
    {
        ["/opt/out/WayBill_v4/1"] = WayBill,
        ["/opt/out/WayBill_v4"] = WayBill,
        ["/untyped/WayBill_v4/1"] = WayBill,
    };

    private LoopbackServer _utm;
    private LoopbackServer _monitoring;

    /// <summary>
    /// Every request that reached the loopback UTM, in arrival order; server threads write to it
    /// while the test reads it.
    /// </summary>
    public ConcurrentQueue<UtmRequest> UtmRequests { get; } = new();
    public ConcurrentQueue<string> Received { get; } = new();
    public string Root { get; } = Directory.CreateTempSubdirectory("agent-test").FullName;
    public string DocumentFolder => Path.Combine(Root, "documents");
    /// <summary>
    /// Only its file name goes into Config.ini as databaseName; the tests look for the file in the
    /// build folder, and Root's unique folder name keeps agents apart.
    /// </summary>
    public string DatabasePath { get; }
    /// <summary>
    /// Chosen before any monitoring server exists, so the agent is configured for it even when
    /// monitoringUp is false and StartMonitoring binds it later.
    /// </summary>
    public int MonitoringPort { get; }
    public IHost Host { get; private set; }
    public HttpClient Client { get; private set; }

    private Agent(bool monitoringUp)
    {
        DatabasePath = Path.Combine(AppContext.BaseDirectory, Path.GetFileName(Root) + ".db");
        _utm = new LoopbackServer(AnswerAsUtm);
        MonitoringPort = FreePort();
        if (monitoringUp) { StartMonitoring(); }
    }

    /// <summary>
    /// Starts the agent; settings replace the values of the shipped Config.ini by key.
    /// </summary>
    public static async Task<Agent> StartAsync(Dictionary<string, string> settings = null, bool monitoringUp = true,
        string environment = "Production", Action<Agent> beforeStart = null)
    {
        var agent = new Agent(monitoringUp);
        var port = FreePort();
        // Defaults that tie the agent to this harness; settings then replace or add entries by
        // key, e.g. ["filter"] = "active" adds a key that is not among these.
        var values = new Dictionary<string, string>
        {
            ["UTMadress"] = agent._utm.Address,
            ["AgentPort"] = port.ToString(),
            ["BaseAddress"] = $"127.0.0.1:{agent.MonitoringPort}/documents",
            ["databaseName"] = Path.GetFileName(agent.DatabasePath),
            ["temporary_files_fullpath"] = agent.DocumentFolder,
        };
        foreach (var (key, value) in settings ?? new()) { values[key] = value; }

        var ini = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Config.ini"));
        foreach (var (key, value) in values)
        {
            // Multiline makes ^ and $ match at each line, so only a line starting with "key=" is
            // rewritten; a key with no such line leaves the text unchanged.
            ini = Regex.Replace(ini, $"^{key}=.*$", $"{key}={value}", RegexOptions.Multiline);
        }
        File.WriteAllText(Path.Combine(agent.Root, "Config.ini"), ini);

        // Runs after the ini is written and before the host starts, so rows and files seeded here
        // are already there for the watcher's first run.
        beforeStart?.Invoke(agent);
        // Log.txt accumulates across agents in the process, so only a count above this baseline
        // shows that this host's watcher started.
        var watcherStarts = WatcherStarts();
        agent.Host = Program.CreateHostBuilder(new[] { "--contentRoot", agent.Root, "--environment", environment }).Build();
        await agent.Host.StartAsync();
        // The watcher creates the database; a request before that would race it to create the table.
        if (!await WaitFor(() => WatcherStarts() > watcherStarts)) { throw new TimeoutException("The queue watcher did not start"); }
        agent.Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };
        return agent;
    }

    public int MonitoringStatus { get; set; } = StatusCodes.Status200OK;

    public void StartMonitoring() =>
        _monitoring = new LoopbackServer(async context =>
        {
            Received.Enqueue(await new StreamReader(context.Request.Body).ReadToEndAsync());
            context.Response.StatusCode = MonitoringStatus;
        }, MonitoringPort);

    /// <summary>
    /// A POST to any path gets 201 with "stored"; any other method gets the table's document with
    /// 200, or 404 with NotFound when the path is not in the table.
    /// </summary>
    private async Task AnswerAsUtm(HttpContext context)
    {
        var request = context.Request;
        var body = await new StreamReader(request.Body).ReadToEndAsync();
        UtmRequests.Enqueue(new UtmRequest(request.Method, request.Path + request.QueryString, request.ContentType,
            request.ContentLength, request.Headers["X-Test"], body));

        var answer = "";
        if (request.Method == HttpMethods.Post)
        {
            context.Response.StatusCode = StatusCodes.Status201Created;
            answer = "stored";
        }
        else if (Documents.TryGetValue(request.Path, out var document))
        {
            if (!request.Path.StartsWithSegments("/untyped")) { context.Response.ContentType = "application/xml"; }
            context.Response.Headers["X-Utm"] = "answered";
            answer = document;
        }
        else
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            context.Response.ContentType = "application/xml";
            answer = NotFound;
        }
        var bytes = Encoding.UTF8.GetBytes(answer);
        // With no Content-Length set, the response body is sent chunked; the Headers test posts to
        // "/chunked/in" to get such an answer.
        if (!request.Path.StartsWithSegments("/chunked")) { context.Response.ContentLength = bytes.Length; }
        await context.Response.Body.WriteAsync(bytes);
    }

    public AgentDataContext CreateDataContext() =>
        new(new DbContextOptionsBuilder<AgentDataContext>().UseSqlite($"Data Source={DatabasePath}").Options);

    /// <summary>
    /// A fresh context with AsNoTracking on each call, so repeated polls from WaitFor see the
    /// current rows, oldest first by CreatedOn.
    /// </summary>
    public List<QueuedDocument> Rows()
    {
        using var context = CreateDataContext();
        return context.QueuedDocuments.AsNoTracking().OrderBy(row => row.CreatedOn).ToList();
    }

    private static int WatcherStarts() => File.Exists(LogFile("Log.txt"))
        ? File.ReadLines(LogFile("Log.txt")).Count(line => line.Contains("класс DocumentQueueWatcher / метод WatchAsync"))
        : 0;

    public static string LogFile(string name) => Path.Combine(AppContext.BaseDirectory, name);

    /// <summary>
    /// Polls every 100 ms for up to 150 tries, about 15 seconds, then checks once more and returns
    /// that result; a condition that is already true returns at once.
    /// </summary>
    public static async Task<bool> WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 150 && !condition(); i++) { await Task.Delay(100); }
        return condition();
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public async ValueTask DisposeAsync()
    {
        if (Host is not null)
        {
            await Host.StopAsync();
            Host.Dispose();
        }
        Client?.Dispose();
        await _utm.DisposeAsync();
        if (_monitoring is not null) { await _monitoring.DisposeAsync(); }
        // Pooled Sqlite connections can keep the database file open; clearing them lets
        // File.Delete remove it.
        SqliteConnection.ClearAllPools();
        File.Delete(DatabasePath);
        Directory.Delete(Root, true);
    }
}

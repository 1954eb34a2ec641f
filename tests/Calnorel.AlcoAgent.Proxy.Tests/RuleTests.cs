/*
 * Resolves the agent's own services from a started host and calls them directly. The tests check
 * how the detector fills a result, how ConfigData parses lines, how the queue orders and skips
 * documents, how a failed send stays queued until the watcher is signalled, and how headers reach
 * UTM. Exception.txt is shared, so each test instance remembers its length at creation.
 */
using System.Net;
using System.Text;
using Calnorel.AlcoAgent.Proxy.Contracts;
using Calnorel.AlcoAgent.Proxy.Contracts.DocumentDetection;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Calnorel.AlcoAgent.Proxy.Tests;

/// <summary>
/// The rules the jobs rest on, through the classes as Startup's service provider creates them.
/// </summary>
public class RuleTests
{
    [Fact]
    public async Task Recognition_FillsPropertiesNamedByPattern_AndRewindsStream()
    {
        await using var agent = await Agent.StartAsync();
        using var scope = agent.Host.Services.CreateScope();
        var detector = scope.ServiceProvider.GetRequiredService<IDocumentDetector>();

        using var wayBill = new MemoryStream(Encoding.UTF8.GetBytes(Agent.WayBill));
        // Traced: the last URL segment 5 becomes UtmDocumentNumber and the segment before it the
        // type, NUMBER and Date fill id and date, and wbregid stays null because the waybill has
        // no WBRegId.
        var result = await detector.DetectTypeAsync(new Uri("http://127.0.0.1/opt/out/WayBill_v4/5"), wayBill);
        Assert.True(result.IsSuccess);
        Assert.Equal(("WayBill_v4", 5, "WB-1", "2026-12-01", (string)null),
            (result.EgaisDocumentType, result.UtmDocumentNumber, result.id, result.date, result.wbregid));
        Assert.Equal(0, wayBill.Position);

        using var regInfo = new MemoryStream(Encoding.UTF8.GetBytes(Agent.RegInfo));
        result = await detector.DetectTypeAsync(new Uri("http://127.0.0.1/opt/out/FORM2REGINFO/6"), regInfo);
        Assert.Equal(("FORM2REGINFO", (string)null, (string)null, "TTN-1"), (result.EgaisDocumentType, result.id, result.date, result.wbregid));
        Assert.Equal(0, regInfo.Position);

        // A document of a configured type without any of its pattern's elements is not recognised.
        using var empty = new MemoryStream(Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><ns:Documents xmlns:ns=\"urn:ns\"/>"));
        // A recognised type with none of its pattern's elements yields null rather than an
        // unsuccessful result.
        Assert.Null(await detector.DetectTypeAsync(new Uri("http://127.0.0.1/opt/out/WayBill_v4/7"), empty));
    }

    /// <summary>
    /// ConfigData keeps its results in static members; the cases checked are a three-digit period
    /// and a pattern line ending in a space.
    /// </summary>
    [Fact]
    public void ConfigData_ReadsPeriodsOfAnyLength_AndPatternLineEndingInWhitespace()
    {
        // The path ConfigData reads; on Linux a file of its own, named "\Config.ini".
        File.WriteAllLines(AppContext.BaseDirectory + "\\Config.ini",
            new[] { "StoragePeriod=7", "LogPeriod=120", "AddPattern DocType=WayBill_v4 id=wb:NUMBER " });

        Domain.ConfigData.GetDataFromConfig();

        Assert.Equal((7, 120), (Domain.ConfigData.storagePeriod, Domain.ConfigData.logPeriod));
        var pattern = Domain.ConfigData.documentPatterns.Last();
        Assert.Equal(("WayBill_v4", "id", "wb:NUMBER"),
            (pattern.DocumentType, pattern.databaseParameterList.Single(), pattern.xmlParameterList.Single()));
    }

    [Fact]
    public async Task Queue_SkipsAcceptedDuplicates_AndGivesOldestNotAccepted()
    {
        await using var agent = await Agent.StartAsync();
        using var scope = agent.Host.Services.CreateScope();
        var queue = scope.ServiceProvider.GetRequiredService<IDocumentQueue>();
        var repository = scope.ServiceProvider.GetRequiredService<IDocumentQueueRepository>();
        var type = new DocumentTypeInfo("application/xml", "WayBill_v4", true);
        // Each document's body is its id, so reading the stream back identifies which file the
        // queue returned.
        Task Enqueue(string id) => queue.EnqueueAsync(new MemoryStream(Encoding.UTF8.GetBytes(id)), type,
            new DocumentDetectionResult { id = id, date = "2026-12-01", wbregid = "TTN-1" });

        await Enqueue("A");
        await Enqueue("B");
        var first = (await queue.GetNextAsync(CancellationToken.None)).Value;
        Assert.Equal("A", first.document.ID);
        using (var reader = new StreamReader(first.stream)) { Assert.Equal("A", reader.ReadToEnd()); }
        // Recording the server response is what makes this row count as accepted for the duplicate
        // check below.
        await repository.UpdateServerResponse(first.document);

        await Enqueue("A"); // matches an accepted row: not queued again
        await Enqueue("B"); // matches a row not yet accepted: queued
        var rows = agent.Rows();
        // Rows by CreatedOn: the accepted A, the first B and the new B; the second A was skipped.
        Assert.Equal(new[] { "A", "B", "B" }, rows.Select(row => row.ID));

        // Skipping the accepted A, both B rows must come out oldest first; each is accepted before
        // the next call.
        foreach (var row in rows.Skip(1))
        {
            var next = (await queue.GetNextAsync(CancellationToken.None)).Value;
            next.stream.Dispose();
            Assert.Equal(row.FileName, next.document.FileName);
            await repository.UpdateServerResponse(next.document);
        }
        Assert.Null(await queue.GetNextAsync(CancellationToken.None));
    }

    [Fact]
    public async Task FailedSend_KeepsDocumentQueued_UntilNextSignal()
    {
        // Monitoring is down at first; its port is reserved, so it can be started later at the
        // configured address.
        await using var agent = await Agent.StartAsync(monitoringUp: false);
        var signal = agent.Host.Services.GetRequiredService<IDocumentQueueWatcherSignal>();

        await agent.Client.GetStringAsync("/opt/out/WayBill_v4/1");
        // The failed send is logged with the monitoring address, and the row stays without a 200.
        Assert.True(await ExceptionLogged($"127.0.0.1:{agent.MonitoringPort}")); // server down
        Assert.NotEqual(200, agent.Rows().Single().ServerResponse);

        agent.MonitoringStatus = 500;
        agent.StartMonitoring();
        signal.Set();
        // Now the server answers 500; the failure is logged with that status and the row still
        // waits.
        Assert.True(await ExceptionLogged("500 (Internal Server Error)"));
        Assert.NotEqual(200, agent.Rows().Single().ServerResponse);

        agent.MonitoringStatus = 200;
        signal.Set();
        Assert.True(await Agent.WaitFor(() => agent.Rows().Single().ServerResponse == 200));
        Assert.Equal(new[] { Agent.WayBill, Agent.WayBill }, agent.Received);
    }

    // Read as the test class is created, before the test's agent starts.
    private readonly int _exceptionLogStart = ExceptionLog().Length;

    private static string ExceptionLog() =>
        File.Exists(Agent.LogFile("Exception.txt")) ? File.ReadAllText(Agent.LogFile("Exception.txt")) : "";

    /// <summary>
    /// Only text appended after this instance was created counts, so exceptions from earlier tests
    /// can't match.
    /// </summary>
    private Task<bool> ExceptionLogged(string text) => Agent.WaitFor(() => ExceptionLog()[_exceptionLogStart..].Contains(text));

    [Fact]
    public async Task Headers_ChunkedAnswerNotCopied_RequestHeadersSplitBetweenMessageAndContent()
    {
        await using var agent = await Agent.StartAsync();
        var request = new HttpRequestMessage(HttpMethod.Post, "/chunked/in") { Content = new StringContent("body") };
        request.Headers.Add("X-Test", "header");

        var answer = await agent.Client.SendAsync(request);

        Assert.Equal(HttpStatusCode.Created, answer.StatusCode);
        Assert.Equal("stored", await answer.Content.ReadAsStringAsync());
        var received = agent.UtmRequests.Single();
        // X-Test is a message header and Content-Length a content header; both reach UTM, 4 being
        // the byte length of "body".
        Assert.Equal(("header", 4L, "body"), (received.Header, received.ContentLength, received.Body));
    }
}

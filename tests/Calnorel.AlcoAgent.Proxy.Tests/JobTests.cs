/*
 * Each test starts its own agent through Agent.StartAsync, sometimes with Config.ini overrides, a
 * different environment or a hook that seeds data. It then calls the agent over HTTP and checks
 * what the loopback UTM and monitoring server received, the database rows and the document folder.
 * Effects that happen in the background, such as dispatch and cleaning, are polled with
 * Agent.WaitFor. Disposing each agent deletes its database and temporary root.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using Xunit;

namespace Calnorel.AlcoAgent.Proxy.Tests;

/// <summary>
/// One test a job of the agent, through the program as Program and Startup join it.
/// </summary>
public class JobTests
{
    [Fact]
    public async Task Start_CreatesDatabaseAndFolder_ListensAndStartsWatcher()
    {
        // StartAsync itself waits for the watcher's first line in Log.txt.
        await using var agent = await Agent.StartAsync();

        Assert.True(File.Exists(agent.DatabasePath));
        Assert.True(Directory.Exists(agent.DocumentFolder));
        // Any 404 shows the agent listens on its port; the loopback UTM has nothing under
        // "/nothing".
        Assert.Equal(HttpStatusCode.NotFound, (await agent.Client.GetAsync("/nothing")).StatusCode);
    }

    [Fact]
    public async Task Proxy_ForwardsRequestsToUtm_AndReturnsItsAnswers()
    {
        await using var agent = await Agent.StartAsync();

        // The query string must reach UTM unchanged, and UTM's custom header and content type must
        // come back to the caller.
        var answer = await agent.Client.GetAsync("/opt/out/WayBill_v4/1?refresh=true");
        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
        Assert.Equal("answered", answer.Headers.GetValues("X-Utm").Single());
        Assert.Equal("application/xml", answer.Content.Headers.ContentType.MediaType);
        Assert.Equal(Agent.WayBill, await answer.Content.ReadAsStringAsync());
        Assert.Contains(agent.UtmRequests, request => request.PathAndQuery == "/opt/out/WayBill_v4/1?refresh=true");

        Assert.Equal(HttpStatusCode.NotFound, (await agent.Client.GetAsync("/opt/out/missing")).StatusCode);

        // The POST body and content type, charset included, travel to UTM, and UTM's 201 and body
        // come back.
        var posted = await agent.Client.PostAsync("/opt/in/WayBill_v4", new StringContent("<Documents/>", Encoding.UTF8, "application/xml"));
        Assert.Equal(HttpStatusCode.Created, posted.StatusCode);
        Assert.Equal("stored", await posted.Content.ReadAsStringAsync());
        var received = agent.UtmRequests.Single(request => request.Method == "POST");
        Assert.Equal("/opt/in/WayBill_v4", received.PathAndQuery);
        Assert.Equal("<Documents/>", received.Body);
        Assert.Equal("application/xml; charset=utf-8", received.ContentType);
    }

    [Fact]
    public async Task Capture_QueuesRecognisedDocument_AndDispatchesItToMonitoring()
    {
        await using var agent = await Agent.StartAsync();

        Assert.Equal(Agent.WayBill, await agent.Client.GetStringAsync("/opt/out/WayBill_v4/1"));

        // Dispatch runs in the background: first wait for monitoring to hold the body, then for
        // the row to record the 200 answer.
        Assert.True(await Agent.WaitFor(() => agent.Received.Contains(Agent.WayBill)));
        Assert.True(await Agent.WaitFor(() => agent.Rows().SingleOrDefault()?.ServerResponse == 200));
        var row = agent.Rows().Single();
        // ID and Date come from the WayBill header's NUMBER and Date elements, the type from the
        // URL segment before the number.
        Assert.Equal("WB-1", row.ID);
        Assert.Equal("2026-12-01", row.Date);
        Assert.Equal("WayBill_v4", row.EgaisDocumentType);
        // With both delete options inactive, the row and its file stay; the URL-named copy is beside it.
        Assert.Equal(Agent.WayBill, File.ReadAllText(Path.Combine(agent.DocumentFolder, row.FileName)));
        // Exactly one name ends in WayBill_v4, so the row's own file is named otherwise.
        Assert.Single(Directory.GetFiles(agent.DocumentFolder, "*WayBill_v4"));
    }

    /// <summary>
    /// Each case expects UTM's answer back unchanged and no row: filter inactive on the path that
    /// Capture sees queued, then, with filter active, a URL without a trailing number, an answer
    /// without Content-Type, and a 404.
    /// </summary>
    [Theory]
    [InlineData("inactive", "/opt/out/WayBill_v4/1", HttpStatusCode.OK)]
    [InlineData("active", "/opt/out/WayBill_v4", HttpStatusCode.OK)]
    [InlineData("active", "/untyped/WayBill_v4/1", HttpStatusCode.OK)]
    [InlineData("active", "/opt/out/WayBill_v4/9", HttpStatusCode.NotFound)]
    public async Task NotRecognised_PassesThrough_AndQueuesNothing(string filter, string path, HttpStatusCode status)
    {
        await using var agent = await Agent.StartAsync(new() { ["filter"] = filter });

        var answer = await agent.Client.GetAsync(path);

        Assert.Equal(status, answer.StatusCode);
        Assert.Equal(status == HttpStatusCode.OK ? Agent.WayBill : Agent.NotFound, await answer.Content.ReadAsStringAsync());
        Assert.Empty(agent.Rows());
    }

    [Fact]
    public async Task Dispatch_WithDeleteOptionsActive_DequeuesRowAndFile()
    {
        await using var agent = await Agent.StartAsync(new() { ["delete_request_files"] = "active", ["delete_base_records"] = "active" });

        await agent.Client.GetStringAsync("/opt/out/WayBill_v4/1");

        Assert.True(await Agent.WaitFor(() => agent.Received.Contains(Agent.WayBill)));
        // After the accepted dispatch the row is removed, and the check below expects its file
        // gone as well.
        Assert.True(await Agent.WaitFor(() => agent.Rows().Count == 0));
        // Only the copy named from the URL is left.
        Assert.All(Directory.GetFiles(agent.DocumentFolder), file => Assert.EndsWith("WayBill_v4", file));
    }

    [Fact]
    public async Task Version_AnsweredByController_WhileOtherPathsReachUtm()
    {
        await using var agent = await Agent.StartAsync();

        // The version is the file version of Program's assembly, returned as a JSON string, hence
        // the quotes.
        var version = FileVersionInfo.GetVersionInfo(typeof(Program).Assembly.Location).FileVersion;
        Assert.Equal($"\"{version}\"", await agent.Client.GetStringAsync("/api/config"));
        // The controller answers /api/config itself without contacting UTM, while an unmatched
        // /api path is forwarded and UTM's 404 is returned.
        Assert.DoesNotContain(agent.UtmRequests, request => request.PathAndQuery.StartsWith("/api/config"));

        Assert.Equal(HttpStatusCode.NotFound, (await agent.Client.GetAsync("/api/other")).StatusCode);
        Assert.Contains(agent.UtmRequests, request => request.PathAndQuery == "/api/other");
    }

    [Fact]
    public async Task ApiDescription_InDevelopment_ListsConfigRoute()
    {
        // In Development, the swagger document must list the Config route and the UI page must
        // answer 200, with nothing reaching UTM.
        await using var agent = await Agent.StartAsync(environment: "Development");

        Assert.Contains("/api/Config", await agent.Client.GetStringAsync("/swagger/v1/swagger.json"));
        Assert.Equal(HttpStatusCode.OK, (await agent.Client.GetAsync("/swagger")).StatusCode);
        Assert.Empty(agent.UtmRequests);
    }

    [Fact]
    public async Task Cleaning_AtWatcherStart_RemovesOnlyWhatIsOlderThanItsPeriod()
    {
        // Local time for log stamps and file creation times; the seeded rows use UTC.
        var now = DateTime.Now;
        var stamp = "yyyy-MM-dd-HH-mm-ss";
        var oldLine = $"{now.AddDays(-10).ToString(stamp)} / класс Test / old line";
        var newLine = $"{now.AddDays(-3).ToString(stamp)} / класс Test / new line";
        // A line without the stamp goes with the stamped line above it.
        File.AppendAllLines(Agent.LogFile("Log.txt"), new[] { oldLine, "old line, continued", newLine, "new line, continued" });

        // Seeding runs in beforeStart, after the ini is written and before the host starts, so the
        // watcher's first run meets rows 40 and 20 days old and files with matching creation
        // times.
        await using var agent = await Agent.StartAsync(beforeStart: agent =>
        {
            using var context = agent.CreateDataContext();
            context.QueuedDocuments.Add(new Domain.QueuedDocument("old", "WayBill_v4", "application/xml", true) { CreatedOn = DateTime.UtcNow.AddDays(-40) });
            context.QueuedDocuments.Add(new Domain.QueuedDocument("new", "WayBill_v4", "application/xml", true) { CreatedOn = DateTime.UtcNow.AddDays(-20) });
            context.SaveChanges();
            Directory.CreateDirectory(agent.DocumentFolder);
            foreach (var (name, days) in new[] { ("old", -40), ("new", -20) })
            {
                var file = Path.Combine(agent.DocumentFolder, name);
                File.WriteAllText(file, name);
                File.SetCreationTime(file, now.AddDays(days));
            }
        });

        // Only the 20-day-old row and file are expected to remain.
        Assert.True(await Agent.WaitFor(() => agent.Rows().Count == 1));
        Assert.Equal("new", agent.Rows().Single().FileName);
        Assert.True(await Agent.WaitFor(() => Directory.GetFiles(agent.DocumentFolder).Select(Path.GetFileName).SequenceEqual(new[] { "new" })));
        Assert.True(await Agent.WaitFor(() =>
            File.ReadAllLines(Agent.LogFile("Log.txt")) is var lines && lines.Contains(newLine) && lines.Contains("new line, continued")
            && !lines.Contains(oldLine) && !lines.Contains("old line, continued")));
    }
}

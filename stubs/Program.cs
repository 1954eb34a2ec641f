// Stand-ins for the two servers the agent talks to, which can't be had here: UTM (the transport
// module of the alcohol register) and the monitoring server. One process listens on both loopback
// addresses that src/Config.ini names (UTMadress, BaseAddress); --utm and --monitoring change them.
//   UTM: GET answers the file stored under the request's path in utm/ as application/xml, 404 when
//        there is none; POST stores the body as the next number under that path and answers with
//        the stored name.
//   Monitoring server: each POST's body is stored as a new file in monitoring/, answer 200.
var builder = WebApplication.CreateBuilder(args);
var utmAddress = builder.Configuration["utm"] ?? "127.0.0.1:18080";
var monitoringAddress = builder.Configuration["monitoring"] ?? "127.0.0.1:18090";
var utmFolder = Path.GetFullPath("utm");
var monitoringFolder = Directory.CreateDirectory("monitoring").FullName;
var app = builder.Build();
app.Urls.Add($"http://{utmAddress}");
app.Urls.Add($"http://{monitoringAddress}");
var utmPort = new Uri($"http://{utmAddress}").Port;

app.Run(async context =>
{
    var request = context.Request;
    if (context.Connection.LocalPort != utmPort)
    {
        if (request.Method != HttpMethods.Post) { context.Response.StatusCode = 405; return; }
        var received = Path.Combine(monitoringFolder, $"{DateTime.Now:yyyyMMdd-HHmmss-fffffff}.xml");
        await using (var file = File.Create(received)) { await request.Body.CopyToAsync(file); }
        Console.WriteLine($"monitoring: {request.Path} -> {received}");
        return;
    }

    var path = Path.GetFullPath(Path.Combine(utmFolder, request.Path.Value.TrimStart('/')));
    if (request.Method == HttpMethods.Post)
    {
        Directory.CreateDirectory(path);
        var number = 1;
        while (File.Exists(Path.Combine(path, number.ToString()))) { number++; }
        await using (var file = File.Create(Path.Combine(path, number.ToString()))) { await request.Body.CopyToAsync(file); }
        var stored = $"{request.Path.Value.TrimEnd('/')}/{number}";
        Console.WriteLine($"utm: POST stored {stored}");
        await context.Response.WriteAsync(stored);
        return;
    }
    if (!File.Exists(path))
    {
        Console.WriteLine($"utm: {request.Method} {request.Path} -> 404");
        context.Response.StatusCode = 404;
        return;
    }
    Console.WriteLine($"utm: {request.Method} {request.Path} -> {path}");
    context.Response.ContentType = "application/xml";
    await context.Response.SendFileAsync(path);
});

app.Run();

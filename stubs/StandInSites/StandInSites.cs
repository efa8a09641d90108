// Stand-in for the sites RingLight talks to, on a loopback address it is given:
// the shop (shop.example: key activation and the licence check), the product
// site's version feed and its support uploads (product.example). The shop holds
// no signing key, so it activates no key.
//
//   dotnet run --project stubs/StandInSites -- http://127.0.0.1:5080 1.0.0 uploads
//   (address, the newest version the feed offers, the folder that keeps uploads)
public static class StandInSites
{
    public static void Main(string[] args) => Start(args[0], args[1], args[2]).WaitForShutdown();

    public static WebApplication Start(string url, string newest, string uploads)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        var app = builder.Build();
        app.Urls.Add(url);
        int lastReport = 0;

        app.MapPost("/api/activate", () => Results.Json(new
        {
            ok = false,
            message = "This stand-in shop holds no signing key, so it can't activate any key.",
        }));
        app.MapPost("/api/check", () => Results.Json(new
        {
            ok = true,
            active = false,
            reason = "unknown key",
            message = "The stand-in shop knows no active key.",
        }));

        app.MapGet("/ringlight/version.json", (HttpRequest request) => Results.Json(new
        {
            version = newest,
            page = $"{request.Scheme}://{request.Host}/download/",
        }));

        // Each upload is kept in a folder of its own, named by its report number.
        app.MapPost("/api/support", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            int report = Interlocked.Increment(ref lastReport);
            var folder = Directory.CreateDirectory(Path.Combine(uploads, report.ToString())).FullName;
            foreach (var file in form.Files)
            {
                await using var saved = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName)));
                await file.CopyToAsync(saved);
            }
            return Results.Json(new { report });
        });

        app.Start();
        return app;
    }
}

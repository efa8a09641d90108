using BravoTra.Diagnostics;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace RingLight.Tests;

public class DiagnosticsTests
{
    private readonly string _folder = Directory.CreateTempSubdirectory("ringlight-diagnostics").FullName;
    private readonly string _uploads;
    private readonly List<CrashPromptMode> _asked = [];
    private bool _answer = true;

    public DiagnosticsTests()
    {
        _uploads = Path.Combine(_folder, "uploads");
        AppLog.Folder = Path.Combine(_folder, "app", "Logs");
        CrashReporter.Prompt = mode =>
        {
            _asked.Add(mode);
            return _answer;
        };
    }

    private static WebApplication StartSupport(string uploads)
    {
        var site = StandInSites.Start("http://127.0.0.1:0", "1.0.0", uploads);
        CrashReporter.SupportUrl = site.Urls.First() + "/api/support";
        return site;
    }

    [Fact]
    public async Task SendLogsAsksThenSendsTheLogFiles()
    {
        await using var site = StartSupport(_uploads);
        AppLog.Info("the line support should see");

        var (outcome, report) = await CrashReporter.SendLogsAsync();

        Assert.Equal((SendLogsOutcome.Sent, 1), (outcome, report));
        Assert.Equal([CrashPromptMode.SendLogs], _asked);
        Assert.Contains("INFO the line support should see", File.ReadAllText(Path.Combine(_uploads, "1", "ringlight.log")));

        _answer = false;
        Assert.Equal((SendLogsOutcome.Canceled, 0), await CrashReporter.SendLogsAsync());
        Assert.Single(Directory.GetDirectories(_uploads));
    }

    [Fact]
    public async Task SendLogsFailsWhenSupportIsDown()
    {
        CrashReporter.SupportUrl = "http://127.0.0.1:9/api/support";
        AppLog.Warn("something");

        Assert.Equal((SendLogsOutcome.Failed, 0), await CrashReporter.SendLogsAsync());
    }

    [Fact]
    public async Task ACrashIsSentAtOnceWithAutoSendOn()
    {
        await using var site = StartSupport(_uploads);
        CrashReporter.AutoSend = true;

        await CrashReporter.CrashedAsync(new InvalidOperationException("the ring fell off"));

        Assert.Equal([CrashPromptMode.CrashAlreadySent], _asked);
        Assert.Contains("the ring fell off", File.ReadAllText(Path.Combine(_uploads, "1", "crash.txt")));
        Assert.Contains("the ring fell off", File.ReadAllText(Path.Combine(_uploads, "1", "ringlight.log")));
    }

    [Fact]
    public async Task ACrashThatWasNotSentIsOfferedAtTheNextStart()
    {
        CrashReporter.SupportUrl = "http://127.0.0.1:9/api/support";
        await CrashReporter.CrashedAsync(new InvalidOperationException("the ring fell off"));
        Assert.Equal([CrashPromptMode.Crash], _asked);

        await using var site = StartSupport(_uploads);
        await CrashReporter.OfferPendingAsync();
        Assert.Equal([CrashPromptMode.Crash, CrashPromptMode.Pending], _asked);
        Assert.Contains("the ring fell off", File.ReadAllText(Path.Combine(_uploads, "1", "crash.txt")));

        await CrashReporter.OfferPendingAsync();
        Assert.Equal(2, _asked.Count);
    }

    [Fact]
    public void AutoSendLastsAcrossStarts()
    {
        Assert.Null(CrashReporter.AutoSend);
        CrashReporter.AutoSend = false;

        AppLog.Folder = Path.Combine(_folder, "other", "Logs");
        Assert.Null(CrashReporter.AutoSend);
        AppLog.Folder = Path.Combine(_folder, "app", "Logs");
        Assert.False(CrashReporter.AutoSend);
    }
}

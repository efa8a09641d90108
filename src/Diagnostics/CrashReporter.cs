using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace BravoTra.Diagnostics;

/// <summary>
/// Sends the logs to support when the user asks, and reports crashes: with
/// <see cref="AutoSend"/> on the report goes at once, otherwise the user is asked.
/// A crash report that wasn't sent is kept beside the logs and offered at the next
/// start. Every question goes through <see cref="Prompt"/>, which the app hands in.
/// </summary>
public static class CrashReporter
{
    private const string DefaultSupportUrl = "https://product.example/api/support";
    private static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(30);

    /// <summary>Where reports go; the tests point it at the stand-in.</summary>
    public static string SupportUrl { get; set; } = DefaultSupportUrl;

    /// <summary>Asks the user (or tells them, for CrashAlreadySent); true is yes. Until the app
    /// hands one in, nothing is asked and nothing is sent.</summary>
    public static Func<CrashPromptMode, bool> Prompt { get; set; } = _ => false;

    /// <summary>Send crash reports without asking: null until the user chooses. Saved beside
    /// the logs folder, so it lasts across starts.</summary>
    public static bool? AutoSend
    {
        get
        {
            try { return bool.TryParse(File.ReadAllText(StatePath("crash-autosend.txt")), out var on) ? on : null; }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
        }
        set
        {
            try { File.WriteAllText(StatePath("crash-autosend.txt"), value?.ToString() ?? ""); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                AppLog.Warn("Couldn't save the crash report choice: " + ex.Message);
            }
        }
    }

    /// <summary>An error the app got past: logged with what was being done.</summary>
    public static void Handled(Exception ex, string what) =>
        AppLog.Warn($"{what}: {ex.GetType().Name}: {ex.Message}");

    /// <summary>Asks, then sends the log files to support. Sent comes with support's report number.</summary>
    public static async Task<(SendLogsOutcome, int)> SendLogsAsync()
    {
        if (!Prompt(CrashPromptMode.SendLogs))
            return (SendLogsOutcome.Canceled, 0);
        int? report = await SendAsync(null);
        return report is int number ? (SendLogsOutcome.Sent, number) : (SendLogsOutcome.Failed, 0);
    }

    /// <summary>An exception nothing caught: logged, kept as the pending report, and sent
    /// at once with AutoSend on, otherwise when the user says yes.</summary>
    public static async Task CrashedAsync(Exception ex)
    {
        AppLog.Warn("Crash: " + ex);
        string report = ex.ToString();
        try { File.WriteAllText(StatePath("pending-crash.txt"), report); }
        catch (Exception x) when (x is IOException or UnauthorizedAccessException) { }
        if (AutoSend == true)
        {
            if (await SendPendingAsync(report))
                Prompt(CrashPromptMode.CrashAlreadySent);
        }
        else if (Prompt(CrashPromptMode.Crash))
            await SendPendingAsync(report);
    }

    /// <summary>At start: offers the crash report that wasn't sent last time. Declined, it is dropped.</summary>
    public static async Task OfferPendingAsync()
    {
        string report;
        try { report = File.ReadAllText(StatePath("pending-crash.txt")); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return; }
        if (Prompt(CrashPromptMode.Pending))
            await SendPendingAsync(report);
        else
            File.Delete(StatePath("pending-crash.txt"));
    }

    private static async Task<bool> SendPendingAsync(string report)
    {
        if (await SendAsync(report) is null)
            return false;
        File.Delete(StatePath("pending-crash.txt"));
        return true;
    }

    // The log files, and the crash when there is one, in one upload; support answers the
    // report's number. Null when it couldn't be sent.
    private static async Task<int?> SendAsync(string? crash)
    {
        try
        {
            using var upload = new MultipartFormDataContent();
            foreach (var path in Directory.GetFiles(AppLog.Folder, "*.log"))
            {
                using var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                using var copy = new MemoryStream();
                await file.CopyToAsync(copy);
                upload.Add(new ByteArrayContent(copy.ToArray()), "logs", Path.GetFileName(path));
            }
            if (crash != null)
                upload.Add(new StringContent(crash), "crash", "crash.txt");
            using var http = new HttpClient { Timeout = ServiceTimeout };
            using var response = await http.PostAsync(SupportUrl, upload);
            response.EnsureSuccessStatusCode();
            using var reply = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            int report = reply.RootElement.GetProperty("report").GetInt32();
            AppLog.Info($"Sent to support: report #{report}");
            return report;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException
                                      or IOException or UnauthorizedAccessException
                                      or KeyNotFoundException or InvalidOperationException)
        {
            AppLog.Warn("Couldn't send to support: " + ex.GetType().Name + ": " + ex.Message);
            return null;
        }
    }

    // Beside the logs folder, in the app's own folder.
    private static string StatePath(string name)
    {
        string folder = Path.GetDirectoryName(Path.GetFullPath(AppLog.Folder))!;
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, name);
    }
}

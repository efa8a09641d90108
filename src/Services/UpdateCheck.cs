using System.Net.Http;
using System.Text.Json;

namespace RingLight.Services;

/// <summary>
/// Whether a newer RingLight is out: asks the product site's version feed and
/// compares its version with this build's. <see cref="Changed"/> is raised on every
/// change of <see cref="State"/>, on the thread that started the check.
/// </summary>
public sealed class UpdateCheck
{
    private const string DefaultFeed = "https://product.example/ringlight/version.json";
    private static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(15);
    // How long after the start (or after the setting is turned on) the check waits.
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(3);
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    private readonly Func<bool> _enabled;
    private readonly string _feed;

    public enum Status { Off, NotYet, Checking, Latest, Available, Unknown }

    /// <summary>This build's three-part version.</summary>
    public static string Running { get; } =
        typeof(UpdateCheck).Assembly.GetName().Version is { } v ? $"{v.Major}.{v.Minor}.{v.Build}" : "0.0.0";

    public Status State { get; private set; }

    /// <summary>The feed's version, once it answered.</summary>
    public string? Newest { get; private set; }

    /// <summary>When the feed last answered.</summary>
    public DateTime? CheckedAt { get; private set; }

    /// <summary>Why the last check failed, in words.</summary>
    public string? Problem { get; private set; }

    /// <summary>The download page the feed names.</summary>
    public string? PageUrl { get; private set; }

    public event Action? Changed;

    /// <summary>
    /// <paramref name="enabled"/> reads the CheckForUpdates setting; <paramref name="feed"/>
    /// lets the tests point the check somewhere safe, the app uses the real feed.
    /// </summary>
    public UpdateCheck(Func<bool> enabled, string? feed = null)
    {
        _enabled = enabled;
        _feed = feed ?? DefaultFeed;
    }

    /// <summary>The setting was just read or saved: off is Off; on checks after a short wait.</summary>
    public async Task SettingChangedAsync()
    {
        if (!_enabled())
        {
            Set(Status.Off);
            return;
        }
        Set(Status.NotYet);
        await Task.Delay(Wait);
        await CheckAsync(false);
    }

    /// <summary>Asks the feed. <paramref name="asked"/>: the user asked, so it checks even with the setting off.</summary>
    public async Task CheckAsync(bool asked)
    {
        if (!asked && !_enabled())
            return;
        Set(Status.Checking);
        try
        {
            using var http = new HttpClient { Timeout = ServiceTimeout };
            var feed = JsonSerializer.Deserialize<Feed>(await http.GetStringAsync(_feed), Json);
            if (!Version.TryParse(feed?.Version, out var newest))
            {
                Problem = "the answer from product.example couldn't be read";
                Set(Status.Unknown);
                return;
            }
            Newest = feed!.Version;
            PageUrl = feed.Page;
            CheckedAt = DateTime.Now;
            Set(newest > Version.Parse(Running) ? Status.Available : Status.Latest);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            Problem = "product.example couldn't be reached (" + ex.Message + ")";
            Set(Status.Unknown);
        }
    }

    private void Set(Status state)
    {
        State = state;
        Changed?.Invoke();
    }

    private sealed record Feed(string? Version, string? Page);
}

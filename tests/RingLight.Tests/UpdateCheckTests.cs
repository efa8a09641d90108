using RingLight.Services;
using Xunit;

namespace RingLight.Tests;

public class UpdateCheckTests
{
    private readonly string _folder = Directory.CreateTempSubdirectory("ringlight-update").FullName;

    [Fact]
    public async Task ANewerVersionIsAvailable()
    {
        // Port 0 lets the system pick a free port; the actual address comes back through
        // site.Urls.
        await using var site = StandInSites.Start("http://127.0.0.1:0", "99.0.0", _folder);
        var updates = new UpdateCheck(() => true, site.Urls.First() + "/ringlight/version.json");
        var seen = new List<UpdateCheck.Status>();
        updates.Changed += () => seen.Add(updates.State);

        await updates.CheckAsync(false);

        Assert.Equal([UpdateCheck.Status.Checking, UpdateCheck.Status.Available], seen);
        Assert.Equal("99.0.0", updates.Newest);
        Assert.Equal(site.Urls.First() + "/download/", updates.PageUrl);
    }

    [Fact]
    public async Task AnUnreachableFeedIsUnknown()
    {
        // Nothing is expected to listen on loopback port 9, so the fetch fails, leaving Unknown
        // and no CheckedAt.
        var updates = new UpdateCheck(() => true, "http://127.0.0.1:9/ringlight/version.json");

        await updates.CheckAsync(false);

        Assert.Equal(UpdateCheck.Status.Unknown, updates.State);
        Assert.Contains("couldn't be reached", updates.Problem);
        Assert.Null(updates.CheckedAt);
    }

    [Fact]
    public async Task TheSettingDecidesWhetherItLooksByItself()
    {
        // The feed reports the running version, so a check ends Latest, not Available.
        await using var site = StandInSites.Start("http://127.0.0.1:0", UpdateCheck.Running, _folder);
        bool on = false;
        var updates = new UpdateCheck(() => on, site.Urls.First() + "/ringlight/version.json");
        var seen = new List<UpdateCheck.Status>();
        updates.Changed += () => seen.Add(updates.State);

        await updates.SettingChangedAsync();
        Assert.Equal([UpdateCheck.Status.Off], seen);

        // With the setting off, passing true still makes the check run.
        await updates.CheckAsync(true);
        Assert.Equal(UpdateCheck.Status.Latest, updates.State);
        Assert.NotNull(updates.CheckedAt);

        on = true;
        seen.Clear();
        await updates.SettingChangedAsync();
        Assert.Equal([UpdateCheck.Status.NotYet, UpdateCheck.Status.Checking, UpdateCheck.Status.Latest], seen);
    }
}

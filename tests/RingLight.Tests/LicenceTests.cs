using System.Text.Json;
using RingLight.Licensing;
using Xunit;

namespace RingLight.Tests;

public class LicenceTests
{
    private readonly string _folder = Directory.CreateTempSubdirectory("ringlight-licence").FullName;

    [Fact]
    public async Task TheShopsRefusalIsShownAndNothingIsSaved()
    {
        await using var shop = StandInSites.Start("http://127.0.0.1:0", "1.0.0", _folder);
        var licence = new AppLicence(_folder, shop.Urls.First() + "/api/activate");

        var result = await licence.ActivateAsync(" RL-1234-5678 ");

        Assert.False(result.Ok);
        Assert.Equal("This stand-in shop holds no signing key, so it can't activate any key.", result.Message);
        Assert.False(File.Exists(Path.Combine(_folder, "licence.json")));
        Assert.False(licence.IsOwned);
    }

    [Fact]
    public async Task AnUnreachableShopIsSaidSo()
    {
        var licence = new AppLicence(_folder, "http://127.0.0.1:9/api/activate");

        var result = await licence.ActivateAsync("RL-1234-5678");

        Assert.False(result.Ok);
        Assert.StartsWith("The shop couldn't be reached", result.Message);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task ALicenceThatDoesNotVerifyIsNotOwned(bool forThisDevice)
    {
        var signature = Convert.ToBase64String(new byte[384]);
        File.WriteAllText(Path.Combine(_folder, "licence.json"), JsonSerializer.Serialize(new
        {
            Device = forThisDevice ? AppLicence.DeviceId : "another-device",
            Purchase = "P-1",
            Issued = "2026-03-02",
            Signature = signature,
        }));
        var licence = new AppLicence(_folder, "http://127.0.0.1:9/api/activate");

        Assert.False(licence.IsOwned);
        Assert.Null(await licence.CheckInAsync());
    }

    [Fact]
    public void TheNoticeLineIsReadBack()
    {
        File.WriteAllText(Path.Combine(_folder, "licence-notice.txt"), "This key is now on another PC.");

        Assert.Equal("This key is now on another PC.", new AppLicence(_folder).Notice);
    }
}

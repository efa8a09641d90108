using System.Text.Json;
using RingLight.Licensing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RingLight.Tests;

public class TrialTests
{
    private readonly string _folder = Directory.CreateTempSubdirectory("ringlight-trial").FullName;
    private DateTime _today = new(2026, 3, 2, 9, 30, 0);

    private TrialPeriod Load() => TrialPeriod.Load(_folder, () => _today);

    [Fact]
    public void SevenDaysFromTheFirstStart()
    {
        var trial = Load();
        trial.Start();
        Assert.Equal(7, trial.DaysLeft);

        _today = _today.AddDays(6);
        trial = Load();
        trial.Start();
        Assert.Equal(1, trial.DaysLeft);
        Assert.False(trial.Over);

        _today = _today.AddDays(1);
        Assert.True(Load().Over);
    }

    [Fact]
    public void StartKeepsTheFirstDayAndReplacesADayAfterToday()
    {
        Load().Start();
        _today = _today.AddDays(2);
        Load().Start();
        Assert.Equal("2026-03-02", Load().FirstDay);

        _today = _today.AddDays(-5);
        var trial = Load();
        trial.Start();
        Assert.Equal("2026-02-27", Load().FirstDay);
        Assert.Equal(7, trial.DaysLeft);
    }

    [Fact]
    public void ASavedDayThatIsNotADateCountsAsNoStart()
    {
        File.WriteAllText(Path.Combine(_folder, "trial.json"), JsonSerializer.Serialize(new { FirstDay = "2026-02-30" }));
        var trial = Load();
        Assert.Null(trial.FirstDay);
        Assert.Equal(7, trial.DaysLeft);
    }
}

using System.IO;

namespace RingLight.Licensing;

/// <summary>
/// The seven days the app unlocks from the first start. The days are counted
/// as calendar days between the saved start day and today, in the machine's
/// own time zone.
///
/// The start is written down once, inside the user's own folder. Deleting the
/// file starts a new trial.
/// </summary>
public sealed class TrialPeriod
{
    /// <summary>Seven days from the first start.</summary>
    public const int Days = 7;

    /// <summary>
    /// Set by Load. System.Text.Json skips private fields, so the path and the clock are never
    /// saved.
    /// </summary>
    private string _path = "";
    // The clock; Load may replace it so tests can choose the day.
    private Func<DateTime> _now = () => DateTime.Now;

    /// <summary>
    /// The saved start day as "yyyy-MM-dd", or <c>null</c> before the first
    /// start. <see cref="DaysLeft"/> and <see cref="Over"/> read it back.
    /// </summary>
    public string? FirstDay { get; set; }

    /// <summary>
    /// Whole days left from <see cref="Days"/>: <see cref="Days"/> on the first
    /// day, 1 on the seventh, 0 once the seventh day has ended - or
    /// <see cref="Days"/> while no start day is saved.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public int DaysLeft => FirstDay == null
        ? Days
        : Math.Clamp(Days - (Today() - ParseFirstDay()).Days, 0, Days);

    /// <summary>True once the seventh day has ended.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool Over => DaysLeft == 0;

    /// <summary>The last day the trial unlocks (the sixth day after the
    /// first start).</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public DateTime LastDay => (FirstDay == null ? Today() : ParseFirstDay()).AddDays(Days - 1);

    /// <summary>The trial's one saved fact under <paramref name="folder"/> (default
    /// the app's own folder under the user's local profile). A missing or
    /// unreadable file, or a saved day that isn't a date, counts as no start
    /// saved yet.</summary>
    public static TrialPeriod Load(string? folder = null, Func<DateTime>? now = null)
    {
        // This is the same default folder AppLicence uses.
        folder ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RingLight");
        var path = Path.Combine(folder, "trial.json");
        TrialPeriod trial;
        try
        {
            // A file holding JSON null gives a fresh trial.
            trial = System.Text.Json.JsonSerializer.Deserialize<TrialPeriod>(File.ReadAllText(path)) ?? new();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Text.Json.JsonException)
        {
            trial = new();
        }
        trial._path = path;
        // Deserialization builds a new instance with the default clock, so the chosen clock is
        // applied afterwards.
        trial._now = now ?? trial._now;
        // An edited date that isn't a date counts as no time at all yet, not as
        // a locked-out trial.
        if (trial.FirstDay != null && !IsDay(trial.FirstDay))
            trial.FirstDay = null;
        return trial;
    }

    /// <summary>
    /// Saves today as the start if nothing's saved yet, or if the saved day lies
    /// after today. Calling it again changes nothing. A failed save is ignored:
    /// the app keeps running either way.
    /// </summary>
    public void Start()
    {
        // A saved day later than today, as when the clock was set back, is replaced by today. An
        // earlier or equal day returns here unchanged.
        if (FirstDay != null && ParseFirstDay() <= Today())
            return;
        var today = Today();
        // The invariant culture keeps the saved form as yyyy-MM-dd under any system calendar.
        FirstDay = today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        try
        {
            // If saving fails, FirstDay stays set in memory, so this run still counts from today.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, System.Text.Json.JsonSerializer.Serialize(this));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Time of day is dropped, so a day counts as soon as the local date changes. For a saved day
    /// D, DaysLeft is 7 on D, 1 on D+6 and 0 from D+7.
    /// </summary>
    private DateTime Today() => _now().Date;

    // Only called once the saved day has been accepted by IsDay.
    private DateTime ParseFirstDay() =>
        DateTime.ParseExact(FirstDay!, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    // An edited date can hold anything, so only a real "yyyy-MM-dd" day is accepted.
    private static bool IsDay(string text) =>
        DateTime.TryParseExact(text, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out _);
}

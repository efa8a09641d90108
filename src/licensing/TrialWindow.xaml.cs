using System.Windows;

namespace RingLight.Licensing;

/// <summary>
/// The window shown while the trial runs: tells how many days are left, shows
/// the shop's notice line if one was left behind, and opens the key entry
/// window. Once a key takes, <see cref="Unlocked"/> is set and the window
/// closes.
/// </summary>
public partial class TrialWindow : Window
{
    private readonly AppLicence _licence;

    /// <summary>True once a key was activated from this window.</summary>
    public bool Unlocked { get; private set; }

    /// <summary>
    /// daysLeft is shown as given; it only picks the heading's wording.
    /// </summary>
    public TrialWindow(AppLicence licence, int daysLeft)
    {
        InitializeComponent();
        _licence = licence;
        // The one-line heading with the days left.
        HeadingText.Text = daysLeft == 1 ? "1 day left in your trial" : $"{daysLeft} days left in your trial";
        var notice = licence.Notice;
        // An empty notice file shows nothing, the same as no file.
        if (notice is { Length: > 0 })
        {
            NoticeText.Text = notice;
            NoticeText.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Closing here leaves Unlocked false.
    /// </summary>
    private void Continue_Click(object sender, RoutedEventArgs e) => Close();

    private void EnterKey_Click(object sender, RoutedEventArgs e)
    {
        // The key entry window, centered over this one; closing it without a
        // key taking leaves the trial window open as it was.
        var parent = this;
        // ShowDialog returns null or false when the dialog closes without a key; only true counts
        // as unlocked.
        var unlocked = new ActivationWindow(_licence, false) { Owner = parent, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog() == true;
        if (unlocked)
        {
            Unlocked = true;
            Close();
        }
    }
}

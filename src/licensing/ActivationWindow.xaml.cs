using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace RingLight.Licensing;

/// <summary>
/// The key entry window: sends the key to the shop and shows its answer. Once a
/// key takes, the dialog's result is true and the window closes.
/// </summary>
public partial class ActivationWindow : Window
{
    private readonly AppLicence _licence;

    /// <param name="trialOver">Opened at start because the trial has ended, rather than from a running trial or Settings.</param>
    public ActivationWindow(AppLicence licence, bool trialOver)
    {
        InitializeComponent();
        _licence = licence;
        HeadingText.Text = trialOver ? "Your trial has ended. Enter your key to keep using RingLight." : "Enter your key";
        var notice = licence.Notice;
        if (notice is { Length: > 0 })
        {
            NoticeText.Text = notice;
            NoticeText.Visibility = Visibility.Visible;
        }
    }

    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        ActivateButton.IsEnabled = false;
        var result = await _licence.ActivateAsync(KeyBox.Text);
        AnswerText.Text = result.Message;
        ActivateButton.IsEnabled = true;
        if (result.Ok)
            DialogResult = true;
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true })?.Dispose();
        e.Handled = true;
    }
}

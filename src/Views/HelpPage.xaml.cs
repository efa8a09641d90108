/*
 * Lets the user open help links in the shell, send the logs through CrashReporter, or open the log
 * folder in Explorer. After the send, the outcome picks the reply. A sent report shows its serial,
 * and a failure offers the folder by reusing OpenLogFolder_Click. Any other outcome shows nothing.
 */
using BravoTra.Diagnostics;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace RingLight.Views;

/// <summary>
/// Interaction logic for HelpPage.xaml
/// </summary>
public partial class HelpPage : System.Windows.Controls.Page
{
    public HelpPage()
    {
        InitializeComponent();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo(e.Uri.ToString());
        psi.UseShellExecute = true;
        Process.Start(psi)?.Dispose();
        // Marking the event handled stops it from travelling further up the element tree.
        e.Handled = true;
    }

    /// <summary>
    /// Sends the logs to support; if that fails, offers to open the folder they're in.
    /// </summary>
    private async void SendLogs_Click(object sender, RoutedEventArgs e)
    {
        AppLog.Info("Send logs to support");
        (SendLogsOutcome outcome, int serial) = await CrashReporter.SendLogsAsync();
        // This runs after the await, back on the UI thread; parenting the message boxes to the
        // page's window keeps them over it.
        var owner = Window.GetWindow(this);
        if (outcome == SendLogsOutcome.Sent)
        {
            MessageBox.Show(owner, $"Thanks! Your logs were sent (report #{serial}).",
                "Send Logs to Support");
        }
        else if (outcome == SendLogsOutcome.Failed &&
                 MessageBox.Show(owner,
                     "Your logs couldn't be sent right now. Open the folder they're in, so you can " +
                     "email them to support@product.example?",
                     "Send Logs to Support", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            OpenLogFolder_Click(sender, e);
    }

    private void OpenLogFolder_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Explorer gets the folder path as its argument; a failed launch is only logged, with
            // no message shown.
            Process.Start("explorer.exe", AppLog.Folder)?.Dispose();
        }
        catch (Exception x) when (x is Win32Exception or InvalidOperationException)
        {
            AppLog.Warn("Couldn't open the log folder: " + x.Message);
        }
    }
}

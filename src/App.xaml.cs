using System.Windows;
using BravoTra.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using RingLight.Licensing;
using RingLight.Properties;
using RingLight.Services;
using RingLight.ViewModels;
using RingLight.Views;

namespace RingLight;

/// <summary>
/// The start: crash handling, then the licence or trial gate, then the services,
/// the update check and the ring's overlay. The app ends only when told to (the
/// control panel's Close or Exit, the ring's Exit, or no key once the trial is over).
/// </summary>
public partial class App : Application
{
    public static new App Current => (App)Application.Current;

    public IServiceProvider Services { get; private set; }
    public AppLicence Licence { get; private set; }
    public TrialPeriod Trial { get; private set; }
    public bool FullVersion { get; set; }
    public UpdateCheck Updates { get; private set; }

    /// <summary>
    /// Order matters: crash hooks first, then the licence or trial gate, and only once that passes,
    /// the services and the overlay.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        CrashReporter.Prompt = Ask;
        DispatcherUnhandledException += async (_, x) =>
        {
            // Marked handled so WPF does not end the process before the awaited report finishes;
            // Shutdown(1) then exits with code 1.
            x.Handled = true;
            await CrashReporter.CrashedAsync(x.Exception);
            Shutdown(1);
        };
        AppDomain.CurrentDomain.UnhandledException += (_, x) =>
            CrashReporter.CrashedAsync((Exception)x.ExceptionObject).Wait();
        AppLog.Info("Start, version " + UpdateCheck.Running);
        _ = CrashReporter.OfferPendingAsync();

        Licence = new AppLicence();
        Trial = TrialPeriod.Load();
        if (Licence.IsOwned)
        {
            FullVersion = true;
            // Check-in runs in the background and never delays or blocks start-up.
            _ = Licence.CheckInAsync();
        }
        else
        {
            // Over is read only after Start has run on this launch.
            Trial.Start();
            if (Trial.Over)
            {
                // Anything but true (cancel or close) ends the app before any services or windows
                // exist.
                if (new ActivationWindow(Licence, true).ShowDialog() != true)
                {
                    Shutdown();
                    return;
                }
                FullVersion = true;
            }
            else
            {
                var trialWindow = new TrialWindow(Licence, Trial.DaysLeft);
                trialWindow.ShowDialog();
                // Closing the trial window without a key still continues, just without the full
                // version.
                FullVersion = trialWindow.Unlocked;
            }
        }

        // Each page is a single instance for the app's lifetime, so it keeps its state across
        // navigation.
        Services = new ServiceCollection()
            .AddSingleton<RingLightViewModel>()
            .AddSingleton<OptionsPage>()
            .AddSingleton<SettingsPage>()
            .AddSingleton<HelpPage>()
            .AddSingleton<AboutPage>()
            .BuildServiceProvider();
        Updates = new UpdateCheck(() => Settings.Default.CheckForUpdates);
        // Applies the saved CheckForUpdates setting once at start.
        _ = Updates.SettingChangedAsync();

        // The overlay is the MainWindow: it opens the control panel and owns it.
        var lightWindow = new LightWindow();
        MainWindow = lightWindow;
        lightWindow.Show();
    }

    // The one prompt CrashReporter asks through; true is the user's yes.
    private static bool Ask(CrashPromptMode mode)
    {
        string text = mode switch
        {
            CrashPromptMode.Crash => "RingLight ran into a problem and has to close. Send a report to support?",
            CrashPromptMode.Pending => "RingLight closed on a problem last time. Send that report to support now?",
            CrashPromptMode.SendLogs => "Send RingLight's log files to support?",
            _ => "RingLight ran into a problem and has to close. A report was sent to support.",
        };
        // With OK only, the result is never Yes, so CrashAlreadySent and any unlisted mode return
        // false.
        var buttons = mode == CrashPromptMode.CrashAlreadySent ? MessageBoxButton.OK : MessageBoxButton.YesNo;
        return MessageBox.Show(text, "RingLight", buttons) == MessageBoxResult.Yes;
    }
}

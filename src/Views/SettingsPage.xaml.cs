/*
 * Code-behind for the settings page. It matches the theme radios and the crash-report switch to
 * the stored values, writes the user's changes back, and handles upgrading and buying. The theme
 * radios set RingLightViewModel.Theme, and the switch sets CrashReporter.AutoSend. A successful
 * activation dialog marks the app as the full version and refreshes the licence bindings.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using BravoTra.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using ModernWpf.Controls;
using RingLight.Licensing;
using RingLight.Properties;
using RingLight.ViewModels;

namespace RingLight.Views
{
    public partial class SettingsPage : System.Windows.Controls.Page
    {
        private RingLightViewModel _ringLightVm;

        public SettingsPage()
        {
            InitializeComponent();
            _ringLightVm = App.Current.Services.GetService<RingLightViewModel>();
            DataContext = _ringLightVm;

            (_ringLightVm?.Theme switch { ThemeChoice.Dark => DarkThemeRadio, ThemeChoice.Light => LightThemeRadio, _ => AutoThemeRadio }).IsChecked = true;
            // AutoSend is nullable, and only an explicit true turns the switch on.
            AutoSendSwitch.IsOn = CrashReporter.AutoSend == true;
        }

        private void AutoSendSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            // Returns when the switch already matches the stored value, for example after the
            // constructor or Page_Loaded set it, so no log line is written in those cases. A null
            // AutoSend counts as false.
            if (CrashReporter.AutoSend.GetValueOrDefault() == AutoSendSwitch.IsOn) return;
            CrashReporter.AutoSend = AutoSendSwitch.IsOn;
            AppLog.Info("Send crash reports automatically: " + AutoSendSwitch.IsOn);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Read again on each load, so the switch shows the stored value every time the page is
            // shown.
            AutoSendSwitch.IsOn = CrashReporter.AutoSend == true;
        }

        private void ThemeRadio_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores Checked events raised while the view model is still unassigned, such as
            // during InitializeComponent.
            if (_ringLightVm == null) return;
            _ringLightVm.Theme = sender == DarkThemeRadio ? ThemeChoice.Dark :
                                 sender == LightThemeRadio ? ThemeChoice.Light : ThemeChoice.System;
        }

        private void UpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            // Modal dialog, centred on the window that contains this page.
            var window = new ActivationWindow(App.Current.Licence, false) { Owner = Window.GetWindow(this), WindowStartupLocation = WindowStartupLocation.CenterOwner };
            if (window.ShowDialog() == true)
            {
                // Only a dialog result of true counts as activation; false or null leaves the
                // licence unchanged.
                App.Current.FullVersion = true;
                _ringLightVm?.LicenceChanged();
            }
        }

        private void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the link with the shell's default handler. The returned process object, if
            // there is one, is disposed at once because nothing waits on it.
            Process.Start(new ProcessStartInfo("https://store.example/buy/") { UseShellExecute = true })?.Dispose();
        }
    }
}

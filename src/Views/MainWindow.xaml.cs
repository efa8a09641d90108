/*
 * Runs the app's main window: tabbed pages shown in a frame, a pill that reports the update
 * checker's state, and a collapse mode that shrinks the window to a small strip. The window takes
 * its view model from the app's service container as its data context and follows the update
 * checker's Changed event until it closes. After its first render it asks the system to draw the
 * caption bar dark or light to match the theme, and does so again on each theme change. On closing
 * it writes the window position, the ring and the preset colours to the settings when the user
 * keeps them, saves, and shuts the app down.
 */
using BravoTra.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using ModernWpf;
using RingLight.Models;
using RingLight.Properties;
using RingLight.Services;
using RingLight.ViewModels;
using RingLight.Views;
using System;

using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace RingLight
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : SourceChord.FluentWPF.AcrylicWindow 
    {
        /// <summary>
        /// A Win32 call into the Desktop Window Manager that sets one attribute of a top-level
        /// window; the value is passed by reference together with its size in bytes.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmSetWindowAttribute(
             IntPtr hwnd,
             DwmWindowAttribute dwAttribute,
             ref int pvAttribute,
             int cbAttribute
         );

        [Flags]
        public enum DwmWindowAttribute : uint
        {
            DWMWA_USE_IMMERSIVE_DARK_MODE = 20,
            DWMWA_MICA_EFFECT = 1029,
        }

        public MainWindow()
        {
            InitializeComponent();
            _ringLightVm = App.Current.Services.GetService<RingLightViewModel>();
            this.DataContext = _ringLightVm;

            // Unsubscribe on close so the update checker doesn't keep this window alive.
            App.Current.Updates.Changed += RefreshUpdate;
            Closed += (_, _) => App.Current.Updates.Changed -= RefreshUpdate;
            
            // Draws the pill once now, because Changed fires only on later state changes.
            RefreshUpdate();
        }

        RingLightViewModel _ringLightVm;
        /// <summary>
        /// These fields hold the expanded size captured at collapse; both stay 0 until the first
        /// collapse.
        /// </summary>
        double _lastHeight;
        double _lastWidth;

        // ---- Update status ---------------------------------------------------------------
        // The pill rebuilds itself whenever the update checker's Changed event fires.
        private void RefreshUpdate()
        {
            UpdateCheck u = App.Current.Updates;
            string here = $"v{UpdateCheck.Running}";
            // Empty until the feed has answered once, so the tooltips add a time only when there
            // is one; the :t format gives a short time in the current culture.
            string looked = u.CheckedAt is { } at ? $" Checked at {at:t}." : "";
            // Each arm picks the pill text, the dot's brush key, the text's brush key and the
            // tooltip; the discard arm covers Off, the one state not named.
            var (text, color, textColor, tip) = u.State switch
            {
                UpdateCheck.Status.Available => ("Update available", "RlAccentText", "RlAccentText",
                    $"RingLight v{u.Newest} is out; this is {here}. Click to open the download page. " +
                    "Installing it keeps your settings and your license."),
                UpdateCheck.Status.Latest => (here, "RlGood", "RlMuted",
                    $"RingLight {here} is the newest version.{looked} Click to check again."),
                UpdateCheck.Status.Checking => (here, "RlMuted", "RlMuted",
                    "Asking product.example whether there's a newer version..."),
                UpdateCheck.Status.NotYet => (here, "RlMuted", "RlMuted",
                    "RingLight " + here + ". It will look for a newer version in a moment. Click to check now."),
                UpdateCheck.Status.Unknown => (here, "RlMuted", "RlMuted",
                    $"RingLight {here}. Couldn't check for a newer version: {u.Problem}.{looked} Click to try again."),
                _ => (here, "RlMuted", "RlMuted",
                    "RingLight " + here + ". Checking for updates is off (Settings tab). Click to check once now."),
            };
            UpdateText.Text = text;
            UpdateText.FontWeight = u.State == UpdateCheck.Status.Available
                ? FontWeights.SemiBold : FontWeights.Normal;
            // The string names the brush's resource key; the theme's dictionaries own the hex.
            UpdateText.SetResourceReference(TextBlock.ForegroundProperty, textColor);
            // Resource references are looked up again when the theme's dictionaries change, so
            // these colours follow a theme switch without another call.
            UpdateDot.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, color);
            // Only Available tints the button; clearing the local value returns the background to
            // the style's own.
            if (u.State == UpdateCheck.Status.Available)
                UpdateButton.SetResourceReference(Control.BackgroundProperty, "RlAccentSoft");
            else
                UpdateButton.ClearValue(Control.BackgroundProperty);
            UpdateButton.ToolTip = tip;
            // The same tip goes to the automation help text, so screen readers can announce it.
            System.Windows.Automation.AutomationProperties.SetHelpText(UpdateButton, tip);
        }

        /// <summary>
        /// In any state but Available a click runs a check even with the setting off, and
        /// RefreshUpdate redraws the pill as the state moves through Checking.
        /// </summary>
        private async void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateCheck u = App.Current.Updates;
            if (u.State == UpdateCheck.Status.Available)  // click the pill when there's
            {                                              // news and it opens the page. 
                try
                {
                    // The shell opens the URL in the default browser; the returned process may be
                    // null, hence the conditional dispose.
                    System.Diagnostics.Process.Start(
                        new System.Diagnostics.ProcessStartInfo(u.PageUrl) { UseShellExecute = true })
                        ?.Dispose();
                }
                catch (Exception ex) when (ex is System.ComponentModel.Win32Exception
                    or InvalidOperationException)
                {
                    // The URL is put in the message so the user can open it by hand.
                    MessageBox.Show(this, "Couldn't open a browser (" + ex.Message + ")." +
                        "\n\nThe download page is " + u.PageUrl, "RingLight",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
                await u.CheckAsync(true);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ContentRendered belongs to the window's presentation source, which exists only once
            // the window is loaded; Window_ContentRendered casts that sender to HwndSource.
            PresentationSource.FromVisual((Visual)sender).ContentRendered += Window_ContentRendered;

            // The Ring tab's page is shown first, matching the mapping in Tab_Checked.
            _mainFrame.Navigate(App.Current.Services.GetService<OptionsPage>());
        }

        /// <summary>
        /// Sets the caption bar's dark-mode attribute to 1 or 0 to match the theme, then switches
        /// the Mica backdrop on in both cases.
        /// </summary>
        static public void EnableMica(HwndSource source, bool darkThemeEnabled)
        {
            int trueValue = 0x00000001;
            int falseValue = 0x00000000;

            if (darkThemeEnabled)
            {
                DwmSetWindowAttribute(source.Handle,
                                    DwmWindowAttribute.DWMWA_USE_IMMERSIVE_DARK_MODE,
                                    ref trueValue,
                                    Marshal.SizeOf(typeof(int)));
            }
            else
            {
                DwmSetWindowAttribute(source.Handle,
                                    DwmWindowAttribute.DWMWA_USE_IMMERSIVE_DARK_MODE,
                                    ref falseValue,
                                    Marshal.SizeOf(typeof(int)));
            }
            DwmSetWindowAttribute(source.Handle,
                                   DwmWindowAttribute.DWMWA_MICA_EFFECT,
                                   ref trueValue,
                                   Marshal.SizeOf(typeof(int)));


        }

        static public void UpdateStyleAttributes(HwndSource hwnd)
        {
            // ModernWpf's theme in effect, so the caption bar contrasts with what is actually
            // drawn.
            bool isDarkTheme = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Dark;
            EnableMica(hwnd, isDarkTheme);
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole app, not just this window.
            Application.Current.Shutdown();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            // A maximized window is first restored to normal size, and a second click then
            // minimizes it.
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
            else
                WindowState = WindowState.Minimized;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Tell the system to use dark or light mode for drawing the caption bar. We want
            // the most contrast so that the buttons in the caption bar are easier to see.
            UpdateStyleAttributes((HwndSource)sender);
            // Applies the caption colours again whenever the theme in effect changes; the captured
            // sender keeps the same window source.
            ThemeManager.Current.ActualApplicationThemeChanged += (ThemeManager s, object ev) => UpdateStyleAttributes((HwndSource)sender);
        }

        private void Tab_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while the XAML is still loading, before the frame is ready;
            // Window_Loaded makes the first navigation instead.
            if (!IsLoaded)
                return;
            AppLog.Info($"Tab: {((RadioButton)sender).Content}");

            // The tab's label text picks the page; a label not listed leaves the frame as it is.
            switch ((((RadioButton)sender).Content as string))
            {
                case "Settings":
                    _mainFrame.Navigate(App.Current.Services.GetService<SettingsPage>());
                    break;
                case "Ring":
                    _mainFrame.Navigate(App.Current.Services.GetService<OptionsPage>());
                    break;
                case "About":
                    _mainFrame.Navigate(App.Current.Services.GetService<AboutPage>());
                    break;
                case "Help":
                    _mainFrame.Navigate(App.Current.Services.GetService<HelpPage>());
                    break;

            }
        }
        private void mainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only store the state of the window if the user wants to in the UI.
            if (_ringLightVm != null && _ringLightVm.PersistRing)
            {
                // The WindowState enum is stored as its integer; RestoreBounds gives the
                // normal-state position even when the window closes maximized or minimized.
                Settings.Default.LastMainWindowState = (int)WindowState;
                Settings.Default.LastMainWindowTop = RestoreBounds.Top;
                Settings.Default.LastMainWindowLeft = RestoreBounds.Left;

                // Ring's JSON leaves out IsOn and the computed members, so the ring restored from
                // this string starts on.
                Settings.Default.LastRing = JsonSerializer.Serialize(_ringLightVm.RingLight);
                Settings.Default.IsDarkThemeOverride = _ringLightVm.IsDarkOverride;
                Settings.Default.IsLightThemeOverride = _ringLightVm.IsLightOverride;
                // Each preset becomes "#AARRGGBB" with two upper-case hex digits per channel:
                // alpha 255, red 0, green 128 and blue 16 give "#FF008010", the form the colour
                // settings' defaults use.
                Settings.Default.CoolColor = $"#{_ringLightVm.CoolColor.A:X2}{_ringLightVm.CoolColor.R:X2}{_ringLightVm.CoolColor.G:X2}{_ringLightVm.CoolColor.B:X2}";
                Settings.Default.BrightColor = $"#{_ringLightVm.BrightColor.A:X2}{_ringLightVm.BrightColor.R:X2}{_ringLightVm.BrightColor.G:X2}{_ringLightVm.BrightColor.B:X2}";
                Settings.Default.AmberColor = $"#{_ringLightVm.AmberColor.A:X2}{_ringLightVm.AmberColor.R:X2}{_ringLightVm.AmberColor.G:X2}{_ringLightVm.AmberColor.B:X2}";
                Settings.Default.WarmColor = $"#{_ringLightVm.WarmColor.A:X2}{_ringLightVm.WarmColor.R:X2}{_ringLightVm.WarmColor.G:X2}{_ringLightVm.WarmColor.B:X2}";
            }

            // Save everything, even if Persist is off.
            Settings.Default.Save();
            // Closing this window ends the app even when other windows are still open.
            Application.Current.Shutdown();
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // The limits are widened before the size is restored, because the collapsed maximums
            // of 290 by 88 would otherwise clamp the restored width and height.
            MinWidth = 380;
            MinHeight = 500;
            MaxWidth = 600;
            MaxHeight = 660;            // Large, some users may have taller monitors and they want to see more of the
                                        // window without scrolling etc. But this should work for most monitors as long
                                        // as they can raise the window off the bottom maybe an inch or so if it doesn't
                                        // fit.
            Width = _lastWidth;
            // Before any collapse both fields are 0, and the minimums set above limit the size.
            Height = _lastHeight;
            UpdateText.Visibility = Visibility.Visible;
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            // The current size is kept before the limits pin the window to 290 by 88, so
            // Expander_Expanded can put it back.
            _lastHeight = ActualHeight;
            _lastWidth = ActualWidth;
            MinWidth = 290;
            MinHeight = 88;
            Width = 290;
            Height = 88;
            MaxWidth = 290;
            MaxHeight = 88;
            // The update text is hidden while the window is only a strip.
            UpdateText.Visibility = Visibility.Collapsed;
        }

        private void mainWindow_Activated(object sender, EventArgs e)
        {
            Window mainWin = Application.Current.MainWindow;
            // Setting Topmost to false and then true forces the window back above other topmost
            // windows; assigning true while it is already true would not count as a change. The
            // same is done for the application's main window, which may be a different window from
            // this one.
            Topmost = false;
            Topmost = true;
            mainWin.Topmost = false;
            mainWin.Topmost = true;
        }

        private void mainWindow_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
    }


}

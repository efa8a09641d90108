/*
 * Holds the state that the ring-light windows and pages share: the desktop size and DPI, the ring
 * itself, four preset colours, the theme and the persisted options. SetDesktop has to run before
 * LoadRing or any fit method, because each placement converts a screen's working area from device
 * pixels to canvas units using DesktopOrigin and Dpi. The constructor reads the colours, theme and
 * persistence flag from application settings, and PersistRing and CheckForUpdates write back and
 * save whenever their value changes. Pages get this view model from the service container and call
 * its fit, preset and licence methods directly. RequestMainWindow lets a caller ask whoever
 * subscribes to show the main window.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using ModernWpf;
using RingLight.Models;

using WinColor = System.Windows.Media.Color;
using WinColors = System.Windows.Media.Colors;
using WinPoint = System.Windows.Point;
using WinRect = System.Windows.Rect;
using WpfMatrix = System.Windows.Media.Matrix;

namespace RingLight.ViewModels
{
    public partial class RingLightViewModel : ObservableObject
    {
        /// <summary>
        /// Canvas size in device-independent units, filled in by SetDesktop from the desktop's
        /// pixel size.
        /// </summary>
        [ObservableProperty] private double _screenWidth;
        [ObservableProperty] private double _screenHeight;
        [ObservableProperty] private DpiScale _dpi;
        [ObservableProperty] private Ring _ringLight;
        /// <summary>
        /// Preset colours that the colour buttons copy onto the ring. They are loaded from settings
        /// in the constructor and can be overwritten from the options page.
        /// </summary>
        [ObservableProperty] private WinColor _amberColor;
        [ObservableProperty] private WinColor _brightColor;
        [ObservableProperty] private WinColor _warmColor;
        [ObservableProperty] private WinColor _coolColor;
        /// <summary>
        /// Built-in preset values, which a preset goes back to when it is reset.
        /// </summary>
        public static readonly WinColor DefaultCool = WinColor.FromRgb(214, 236, 255);
        public static readonly WinColor DefaultBright = WinColors.White;
        public static readonly WinColor DefaultWarm = WinColor.FromRgb(255, 241, 208);
        public static readonly WinColor DefaultAmber = WinColor.FromRgb(255, 196, 92);

        private ThemeChoice _theme;
        private bool _persistRing;

        /// <summary>
        /// Top-left corner of the whole desktop in device pixels. It is negative when a monitor
        /// sits left of or above the primary one, and it is subtracted so that canvas coordinates
        /// start at zero.
        /// </summary>
        public System.Drawing.Point DesktopOrigin { get; private set; }
        public string LicenceStatus { get => App.Current.FullVersion ? "Full version" : "Free trial"; }
        public string TrialLastDay { get => App.Current.Trial.LastDay.ToString("d"); }
        public bool CanUpgrade => !App.Current.FullVersion;

        // App.Current.FullVersion flipped while the app is running (the user activated just now):
        // tell every binding that depends on it.
        internal void LicenceChanged()
        {
            OnPropertyChanged(nameof(LicenceStatus));
            OnPropertyChanged(nameof(TrialLastDay));
            OnPropertyChanged(nameof(CanUpgrade));
        }

        /// <summary>
        /// Stores the origin and DPI, then divides the desktop's pixel size by the DPI scale. For
        /// example, a desktop 3840 pixels wide at DpiScaleX 1.5 gives a ScreenWidth of 2560.
        /// </summary>
        public void SetDesktop(Rectangle desktop, DpiScale dpi)
        {
            DesktopOrigin = desktop.Location;
            Dpi = dpi;
            ScreenWidth = desktop.Width / dpi.DpiScaleX;
            ScreenHeight = desktop.Height / dpi.DpiScaleY;
        }

        /// <summary>
        /// Turns a device rectangle into a canvas rectangle by shifting it by the desktop origin
        /// and then dividing by the DPI scale. With origin X at -1920 and a scale of 1.25, a
        /// monitor at device X 1920 lands at canvas X (1920 + 1920) / 1.25 = 3072.
        /// </summary>
        public static Rect ToCanvas(Rectangle device, System.Drawing.Point origin, DpiScale dpi) =>
            new((device.X - origin.X) / dpi.DpiScaleX, (device.Y - origin.Y) / dpi.DpiScaleY,
                device.Width / dpi.DpiScaleX, device.Height / dpi.DpiScaleY);

        /// <summary>
        /// Inverse of ToCanvas for a point: multiply by the scale, then add the origin. The int
        /// cast truncates, so canvas X 101 at scale 1.25 becomes 126, not 126.25.
        /// </summary>
        public static System.Drawing.Point ToDevice(System.Drawing.Point canvas, System.Drawing.Point origin, DpiScale dpi) =>
            new(origin.X + (int)(canvas.X * dpi.DpiScaleX), origin.Y + (int)(canvas.Y * dpi.DpiScaleY));

        public RingLightViewModel()
        {
            // Read into the field rather than through PersistRing, so that loading neither saves
            // settings back nor raises a change.
            _persistRing = (bool)Properties.Settings.Default["PersistRing"];
            // Dark wins when both override flags are set. Assigning Theme applies the theme to the
            // application at once.
            Theme = (bool)Properties.Settings.Default["IsDarkThemeOverride"] ? ThemeChoice.Dark :
                    (bool)Properties.Settings.Default["IsLightThemeOverride"] ? ThemeChoice.Light : ThemeChoice.System;

            string coolColor = Properties.Settings.Default["CoolColor"].ToString();
            // Each colour setting must hold text that the WPF ColorConverter parses, such as a
            // named colour or #AARRGGBB, otherwise the conversion throws.
            CoolColor = (WinColor)System.Windows.Media.ColorConverter.ConvertFromString(coolColor);

            string amberColor = Properties.Settings.Default["AmberColor"].ToString();
            AmberColor = (WinColor)System.Windows.Media.ColorConverter.ConvertFromString(amberColor);
            string brightColor = Properties.Settings.Default["BrightColor"].ToString();
            BrightColor = (WinColor)System.Windows.Media.ColorConverter.ConvertFromString(brightColor);
            string warmColor = Properties.Settings.Default["WarmColor"].ToString();
            WarmColor = (WinColor)System.Windows.Media.ColorConverter.ConvertFromString(warmColor);

        }

        // Restore the last saved ring; otherwise a fresh ring centred on `startupScreen`.
        public void LoadRing(Screen startupScreen)
        {
            // Saved ring as JSON; an empty value means no ring has been stored.
            string json = Properties.Settings.Default["LastRing"].ToString();
            Ring ring;

            // Local function that assigns the captured ring variable, so the else branch and the
            // null fallback below both use it.
            void CreateNewRing()
            {
                ring = new Ring();
                CenterOnScreen(ring, startupScreen);
            }

            // Holding F5 or F6 at launch skips restoring the saved ring and always starts a fresh one.
            // (Keyboard.IsKeyDown reads physical key state, not key focus, so it works before
            // the window has activated.)
            if (PersistRing && !string.IsNullOrEmpty(json) &&
                !Keyboard.IsKeyDown(System.Windows.Input.Key.F5) &&
                !Keyboard.IsKeyDown(System.Windows.Input.Key.F6))
            {
                try
                {
                    // A JSON literal null also produces null here, and the fallback below replaces
                    // it.
                    ring = (Ring)System.Text.Json.JsonSerializer.Deserialize(json, typeof(Ring));
                }
                catch (Exception ex)
                {
                    // A saved ring that cannot be read is reported without rethrowing. Setting
                    // ring to null makes the fallback create a fresh one.
                    BravoTra.Diagnostics.CrashReporter.Handled(ex, "Reading the saved ring; starting from the default");
                    ring = null;
                }
            }
            else
            {
                CreateNewRing();
            }

            // Covers both a failed deserialisation and a null result.
            if (ring is null) CreateNewRing();
            RingLight = ring;
        }

        // The screen under the centre of the ring.
        private Screen ScreenUnderRing() => Screen.FromPoint(ToDevice(RingLight.CenterPoint, DesktopOrigin, Dpi));

        // That screen's working area (excludes the taskbar) as a canvas point range.
        private WinRect WorkingAreaOnCanvas(Screen screen) => ToCanvas(screen.WorkingArea, DesktopOrigin, Dpi);

        // Fit the ring — a square — within a screen's working area, centred on it horizontally
        // and snapped to its top edge.
        private void CenterOnScreen(Ring ring, Screen screen)
        {
            // For a 1920 by 1040 working area at canvas (0, 0), side is 1040, X = 0 + 960 - 520 =
            // 440 and Y = 0.
            WinRect workingArea = WorkingAreaOnCanvas(screen);
            double side = Math.Min(workingArea.Width, workingArea.Height);
            ring.W = side;
            ring.H = side;
            ring.X = workingArea.X + workingArea.Width * 0.5 - side * 0.5;
            ring.Y = workingArea.Y;
            // ScaleX and ScaleY go back to 1 here and in each fit method below.
            ring.ScaleX = 1;
            ring.ScaleY = 1;
        }

        /// <summary>
        /// Stretches the ring over the whole working area of the screen under its centre. Unlike
        /// CenterOnScreen, the result does not have to be square.
        /// </summary>
        internal void FitToScreen()
        {
            WinRect workingArea = WorkingAreaOnCanvas(ScreenUnderRing());
            RingLight.X = workingArea.X;
            RingLight.Y = workingArea.Y;
            RingLight.W = workingArea.Width;
            RingLight.H = workingArea.Height;
            RingLight.ScaleX = 1;
            RingLight.ScaleY = 1;
        }
        /// <summary>
        /// Takes the working area's width and left edge and keeps the ring's Y and H.
        /// </summary>
        internal void FitToWidth()
        {
            WinRect workingArea = WorkingAreaOnCanvas(ScreenUnderRing());
            RingLight.W = workingArea.Width;
            RingLight.X = workingArea.X;
            RingLight.ScaleX = 1;
            RingLight.ScaleY = 1;
        }

        /// <summary>
        /// Takes the working area's height and top edge and keeps the ring's X and W.
        /// </summary>
        internal void FitToHeight()
        {
            WinRect workingArea = WorkingAreaOnCanvas(ScreenUnderRing());
            RingLight.H = workingArea.Height;
            RingLight.Y = workingArea.Y;
            RingLight.ScaleX = 1;
            RingLight.ScaleY = 1;
        }

        /// <summary>
        /// Makes the ring square again and recentres it on the screen it is currently over.
        /// </summary>
        internal void FitToCenter()
        {
            CenterOnScreen(RingLight, ScreenUnderRing());
        }

        /// <summary>
        /// Works out again which monitor holds the ring's centre and stores that screen on the
        /// ring.
        /// </summary>
        internal void UpdateCurrentScreen() => RingLight.CurrentScreen = ScreenUnderRing();


        public bool PersistRing
        {
            get => _persistRing;
            set
            {
                // NOTE: no-op if already set to same value.
                if (_persistRing.Equals(value)) return;

                _persistRing = value;
                OnPropertyChanged(nameof(PersistRing));
                // Written and saved on every real change, so LoadRing reads the current choice at
                // the next launch.
                Properties.Settings.Default["PersistRing"] = _persistRing;
                Properties.Settings.Default.Save();
            }
        }

        public ThemeChoice Theme
        {
            get => _theme;
            set
            {
                // There is no equality check, so every assignment reapplies the theme and raises a
                // change notification.
                _theme = value;
                // ModernWpf treats a null ApplicationTheme as following the system setting, which
                // is what ThemeChoice.System maps to.
                ThemeManager.Current.ApplicationTheme = value switch
                {
                    ThemeChoice.Dark => ApplicationTheme.Dark,
                    ThemeChoice.Light => ApplicationTheme.Light,
                    _ => null
                };
                OnPropertyChanged(nameof(Theme));
            }
        }
        public bool IsDarkOverride => Theme == ThemeChoice.Dark;
        public bool IsLightOverride => Theme == ThemeChoice.Light;

        /// <summary>
        /// Backed only by application settings with no field, so the getter reads the stored value
        /// each time.
        /// </summary>
        public bool CheckForUpdates
        {
            get => (bool)Properties.Settings.Default["CheckForUpdates"];
            set
            {
                if (CheckForUpdates == value) return;
                Properties.Settings.Default["CheckForUpdates"] = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(nameof(CheckForUpdates));
                // The returned task is not awaited here.
                App.Current.Updates.SettingChangedAsync();
            }
        }

        /// <summary>
        /// Only raises RequestMainWindow; the view model creates no window itself.
        /// </summary>
        internal void ShowMainWindow()
        {
            OnRequestMainWindow(new EventArgs());
        }
        public event EventHandler RequestMainWindow;
        protected virtual void OnRequestMainWindow(EventArgs e)
        {
            RequestMainWindow?.Invoke(this, e);
        }

        

        /// <summary>
        /// Copies the chosen preset colour onto the ring's fill. Any value other than the four
        /// presets leaves the fill unchanged.
        /// </summary>
        internal void ApplyPreset(PresetType preset)
        {
            switch (preset)
            {
                case PresetType.Cool:
                    RingLight.FillColor = CoolColor;
                    break;
                case PresetType.Amber:
                    RingLight.FillColor = AmberColor;
                    break;
                case PresetType.Warm:
                    RingLight.FillColor = WarmColor;
                    break;
                case PresetType.Bright:
                    RingLight.FillColor = BrightColor;
                    break;
                default:
                    break;
            }
        }
    }
}

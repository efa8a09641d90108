/*
 * Shows the ring light in a window that spans the whole virtual desktop, bound to a
 * RingLightViewModel taken from the app's service provider. The window resizes itself to the
 * desktop once its handle exists and again whenever its DPI changes. Thumbs defined in the XAML
 * move and resize the ring through Models.IMove, and the shared mode field lets only one kind of
 * drag act at a time. Context menu items forward to view model actions and presets. On load it
 * places the ring on the primary screen, then creates and positions the control panel window,
 * which the view model can later ask to bring forward.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Extensions.DependencyInjection;

namespace RingLight
{
    /// <summary>
    /// Interaction logic for LightWindow.xaml
    /// </summary>
    public partial class LightWindow : Window
    {
        /// <summary>
        /// Control panel window, created in Window_Loaded; the RequestMainWindow handler reads it,
        /// and that handler is only subscribed after this field is assigned.
        /// </summary>
        private MainWindow _mainWindow = null;
        private ViewModels.RingLightViewModel? _ringLightVm = null;
        /// <summary>
        /// Drag state shared by both kinds of thumb: 0 is idle, 1 is moving and 2 is resizing.
        /// </summary>
        private int mode;

        [DllImport("User32.dll")]
        public static extern UInt32 GetDpiForWindow(IntPtr hWnd);

        public LightWindow()
        {
            InitializeComponent();

            // The view model is the data context for the window's bindings and receives every
            // forwarded menu action.
            _ringLightVm = App.Current.Services.GetService<ViewModels.RingLightViewModel>();
            DataContext = _ringLightVm;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Runs here because the window handle now exists, so GetDpi returns the DPI of the
            // monitor the window is actually on.
            CoverDesktop(VisualTreeHelper.GetDpi(this));
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);

            // Moving to a monitor with another scale changes the pixel-to-unit ratio, so the
            // desktop cover is recomputed with the new scale.
            CoverDesktop(newDpi);
        }

        /// <summary>
        /// The virtual screen is in device pixels and WPF positions use device-independent units,
        /// so each coordinate is divided by the scale. For example, a virtual screen starting at X
        /// = -1920 at 150% scale (1.5) gives Left = -1280.
        /// </summary>
        private void CoverDesktop(DpiScale dpi)
        {
            var virtualScreen = System.Windows.Forms.SystemInformation.VirtualScreen;

            // The view model receives the desktop and DPI before its ScreenWidth and ScreenHeight
            // are read for the window size.
            _ringLightVm.SetDesktop(virtualScreen, dpi);

            Left = virtualScreen.X / dpi.DpiScaleX;
            Top = virtualScreen.Y / dpi.DpiScaleY;

            Width = _ringLightVm.ScreenWidth;
            Height = _ringLightVm.ScreenHeight;
        }

        private void MoveThumb_Loaded(object sender, RoutedEventArgs e)
        {
            Thumb thumb = (Thumb)sender;

            thumb.DragDelta += MoveThumb_DragDelta;
            thumb.DragStarted += MoveThumb_DragStarted;
            thumb.DragCompleted += MoveThumb_DragCompleted;
        }

        private void MoveThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // A drag already in progress on another thumb keeps its mode, so this drag's deltas
            // are ignored.
            if (mode > 0)
            {
                return;
            }

            mode = 1;
        }

        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (mode != 1)
            {
                return;
            }

            // The thumb's data context must implement Models.IMove; the deltas shift its position
            // by the mouse movement since the last event.
            var ringLight = (Models.IMove)((FrameworkElement)sender).DataContext;

            if (ringLight != null)
            {
                ringLight.X += e.HorizontalChange;
                ringLight.Y += e.VerticalChange;
            }
        }

        private void MoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Resetting to 0 lets the next drag of either kind start.
            mode = 0;

            _ringLightVm?.UpdateCurrentScreen();
        }

        private void ShowControlPanelMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm?.ShowMainWindow();
        }

        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            App.Current.Shutdown(0);
        }

        private void FitToScreenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm?.FitToScreen();
        }

        private void FitToWidthMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm?.FitToWidth();
        }

        private void FitToHeightMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm?.FitToHeight();
        }

        private void CenterMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm?.FitToCenter();
        }

        /// <summary>
        /// Hooks the drag events in code, per thumb, as each thumb loads.
        /// </summary>
        private void ResizeThumb_Loaded(object sender, RoutedEventArgs e)
        {
            Thumb thumb = (Thumb)sender;

            thumb.DragDelta += ResizeThumb_DragDelta;
            thumb.DragStarted += ResizeThumb_DragStarted;
            thumb.DragCompleted += ResizeThumb_DragCompleted;
        }

        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (mode > 0)
            {
                return;
            }

            mode = 2;
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (mode != 2)
            {
                return;
            }

            var thumb = (Thumb)sender;
            System.Diagnostics.Debug.Print(thumb.Tag.ToString());
            var ringLight = (Models.IMove)thumb.DataContext;

            if (ringLight != null)
            {
                // Tag names the edge or corner being dragged. Dragging a left or top edge moves
                // the origin by the delta and changes the size by the opposite amount, so the far
                // edge stays put. For example, X = 100 and W = 300 dragged by -20 give X = 80 and
                // W = 320, and the right edge stays at 400. Right and bottom edges change only the
                // size. Each corner combines its two edges.
                if (thumb.Tag.ToString() == "Left")
                {
                    ringLight.W -= e.HorizontalChange;
                    ringLight.X += e.HorizontalChange;
                }
                else if (thumb.Tag.ToString() == "Right")
                {
                    ringLight.W += e.HorizontalChange;
                }
                else if (thumb.Tag.ToString() == "Top")
                {
                    ringLight.H -= e.VerticalChange;
                    ringLight.Y += e.VerticalChange;
                }
                else if (thumb.Tag.ToString() == "Bottom")
                {
                    ringLight.H += e.VerticalChange;
                }
                else if (thumb.Tag.ToString() == "SizeNW")
                {
                    ringLight.W -= e.HorizontalChange;
                    ringLight.X += e.HorizontalChange;

                    ringLight.H -= e.VerticalChange;
                    ringLight.Y += e.VerticalChange;
                }
                else if (thumb.Tag.ToString() == "SizeSE")
                {
                    ringLight.W += e.HorizontalChange;

                    ringLight.H += e.VerticalChange;
                }
                else if (thumb.Tag.ToString() == "SizeSW")
                {
                    ringLight.W -= e.HorizontalChange;
                    ringLight.X += e.HorizontalChange;

                    ringLight.H += e.VerticalChange;
                }
                else if (thumb.Tag.ToString() == "SizeNE")
                {
                    ringLight.W += e.HorizontalChange;

                    ringLight.H -= e.VerticalChange;
                    ringLight.Y += e.VerticalChange;
                }
            }
        }

        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            mode = 0;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The ring is first placed on the primary screen, and the current screen is then
            // updated from that placement.
            _ringLightVm?.LoadRing(System.Windows.Forms.Screen.PrimaryScreen);
            _ringLightVm?.UpdateCurrentScreen();

            _mainWindow = new();
            // The control panel opens at its minimum size.
            _mainWindow.Width = _mainWindow.MinWidth;
            _mainWindow.Height = _mainWindow.MinHeight;

            _ringLightVm.RequestMainWindow += _ringLightVm_RequestMainWindow;

            var persistRing = (bool)Properties.Settings.Default["PersistRing"];
            // The value -1 means no saved state, so the panel is centred instead.
            var lastState = -1;

            if (persistRing)
            {
                lastState = (int)Properties.Settings.Default["LastMainWindowState"];
            }

            // The saved position is restored only when persistence is on and neither F5 nor F6 is
            // held down during load.
            if (lastState > -1 &&
                !Keyboard.IsKeyDown(System.Windows.Input.Key.F5) &&
                !Keyboard.IsKeyDown(System.Windows.Input.Key.F6))
            {
                _mainWindow.Owner = App.Current.MainWindow;
                _mainWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                _mainWindow.Left = (double)Properties.Settings.Default["LastMainWindowLeft"];
                _mainWindow.Top = (double)Properties.Settings.Default["LastMainWindowTop"];
                _mainWindow.WindowState = (WindowState)Properties.Settings.Default["LastMainWindowState"];
            }
            else
            {
                _mainWindow.Owner = App.Current.MainWindow;
                var workingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                var dpi = _ringLightVm.Dpi;
                _mainWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                // The working area is in device pixels. Its centre is scaled to device-independent
                // units, and half the panel's size is subtracted. For example, a working area at X
                // = 0 and 1920 wide at scale 1.5 gives a centre of 640, so a panel 400 wide gets
                // Left = 440.
                _mainWindow.Left = (workingArea.X + workingArea.Width * 0.5d) / dpi.DpiScaleX - _mainWindow.Width * 0.5d;
                _mainWindow.Top = (workingArea.Y + workingArea.Height * 0.5d) / dpi.DpiScaleY - _mainWindow.Height * 0.5d;
            }

            _mainWindow.Show();
        }

        private void _ringLightVm_RequestMainWindow(object? sender, EventArgs e)
        {
            // A minimised panel is restored before it is activated, so a request always brings it
            // into view.
            _mainWindow.WindowState = WindowState.Normal;
            _mainWindow.Activate();
        }

        private void RingThumb_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Every wheel notch changes thickness by exactly 1, whatever the size of Delta:
            // scrolling up thins the ring, scrolling down thickens it, and a zero delta leaves it
            // unchanged.
            _ringLightVm.RingLight.Thickness += e.Delta > 0 ? -1 : e.Delta < 0 ? 1 : 0;
        }

        private void PowerOffMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.RingLight.IsOn = false;
        }

        private void ApplyCoolPresetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.ApplyPreset(ViewModels.PresetType.Cool);
        }

        private void ApplyBrightPresetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.ApplyPreset(ViewModels.PresetType.Bright);
        }

        private void ApplyWarmPresetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.ApplyPreset(ViewModels.PresetType.Warm);
        }

        private void ApplyAmberPresetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.ApplyPreset(ViewModels.PresetType.Amber);
        }

        private void MenuItem_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void FontIcon_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void MenuItem_Loaded_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// A context menu sits outside the window's visual tree and does not inherit its data
        /// context, so each top-level MenuItem is given the view model here; items that are not
        /// MenuItem are skipped.
        /// </summary>
        private void ContextMenu_Loaded(object sender, RoutedEventArgs e)
        { 
            foreach (var item in ((ContextMenu)sender).Items)
            {
                if (item is MenuItem menuItem)
                {
                    menuItem.DataContext = _ringLightVm;
                }
            }
        }
    }
}

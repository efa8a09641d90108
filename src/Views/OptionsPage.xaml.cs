/*
 * Code-behind for the options page that turns button and menu clicks into calls on
 * RingLightViewModel. The fit buttons forward to the view model's fit methods, and the colour
 * buttons copy a preset onto the ring's fill. Each preset also has two menu items: one stores the
 * ring's current fill as that preset, the other restores the built-in default.
 */
using System.Windows;
using System.Windows.Controls;
using BravoTra.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using RingLight.ViewModels;

namespace RingLight.Views
{
    public partial class OptionsPage : Page
    {
        /// <summary>
        /// Resolved from the app's service container; it serves both as the binding source and as
        /// the target of the click handlers.
        /// </summary>
        private RingLightViewModel _ringLightVm;

        public OptionsPage()
        {
            InitializeComponent();
            _ringLightVm = App.Current.Services.GetService<RingLightViewModel>();
            DataContext = _ringLightVm;
        }

        /// <summary>
        /// Because of the null-conditional call, the click does nothing if the container returned
        /// no view model.
        /// </summary>
        private void FitToScreenButton_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm?.FitToScreen();
        }

        private void FitToWidthButton_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm?.FitToWidth();
        }

        private void FitToHeightButton_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm?.FitToHeight();
        }

        private void CenterButton_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm?.FitToCenter();
        }

        /// <summary>
        /// Copies the cool preset onto the ring's current fill. The bright, warm and amber buttons
        /// below work the same way with their own presets.
        /// </summary>
        private void CoolButton_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.RingLight.FillColor = _ringLightVm.CoolColor;
        }

        private void BrightButton_Click(object sender, RoutedEventArgs e)
		{
			_ringLightVm.RingLight.FillColor = _ringLightVm.BrightColor;
		}

		private void WarmButton_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.RingLight.FillColor = _ringLightVm.WarmColor;
        }

        private void AmberButton_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.RingLight.FillColor = _ringLightVm.AmberColor;
        }

        /// <summary>
        /// Saves the ring's current fill as the new cool preset, the reverse of what
        /// CoolButton_Click does.
        /// </summary>
        private void CoolPresetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.CoolColor = _ringLightVm.RingLight.FillColor;
        }

        /// <summary>
        /// Restores the cool preset to its built-in default and leaves the ring's fill as it is.
        /// </summary>
        private void CoolPresetResetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.CoolColor = RingLightViewModel.DefaultCool;
        }

        private void BrightPresetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.BrightColor = _ringLightVm.RingLight.FillColor;
        }

        private void BrightPresetResetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.BrightColor = RingLightViewModel.DefaultBright;
        }

        private void WarmPresetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.WarmColor = _ringLightVm.RingLight.FillColor;
        }

        private void WarmPresetResetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.WarmColor = RingLightViewModel.DefaultWarm;
        }

        private void AmberPresetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.AmberColor = _ringLightVm.RingLight.FillColor;
        }

        private void AmberPresetResetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _ringLightVm.AmberColor = RingLightViewModel.DefaultAmber;
        }
    }
}

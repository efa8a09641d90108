/*
 * Shows the running assembly's version and opens links and documents through the Windows shell.
 * The licence and notices buttons use a text file installed beside the executable and fall back to
 * a web page when that file is absent. Open logs a launch failure as a warning instead of
 * throwing.
 */
using BravoTra.Diagnostics;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace RingLight.Views;

/// <summary>
/// Interaction logic for AboutPage.xaml
/// </summary>
public partial class AboutPage : System.Windows.Controls.Page
{
    
    public AboutPage()
    {
        InitializeComponent();
        Version? v = Assembly.GetExecutingAssembly().GetName().Version;
        // The three-part version.
        VersionText.Text = v is not null ? $"Version {v.Major}.{v.Minor}.{v.Build}" : "";
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo(e.Uri.ToString());
        psi.UseShellExecute = true;
        // Shell execution hands the link to the default handler; Start can return null, so the
        // handle is disposed only when one comes back.
        Process.Start(psi)?.Dispose();
        e.Handled = true;
    }

    /// <summary>
    /// Opens the license installed beside the exe; if that copy is gone, the web page takes over.
    /// </summary>
    private void License_Click(object sender, RoutedEventArgs e)
    {
        OpenInstalled("LICENSE.txt", "https://product.example/license/");
    }

    /// <summary>The privacy policy lives on the web only.</summary>
    private void Privacy_Click(object sender, RoutedEventArgs e)
    {
        Open("https://product.example/privacy/");
    }

    private void Notices_Click(object sender, RoutedEventArgs e)
    {
        OpenInstalled("THIRD-PARTY-NOTICES.txt", "https://product.example/");
    }

    private static void OpenInstalled(string fileName, string fallbackUrl)
    {
        string installed = Path.Combine(AppContext.BaseDirectory, fileName);
        Open(File.Exists(installed) ? installed : fallbackUrl);
    }

    /// <summary>
    /// Only these two launch errors are caught and logged; any other exception reaches the caller.
    /// </summary>
    private static void Open(string target)
    {
        try
        {
            Process.Start(new ProcessStartInfo(target) { UseShellExecute = true })?.Dispose();
        }
        catch (Exception x) when (x is Win32Exception or InvalidOperationException)
        {
            AppLog.Warn("Couldn't open " + target + ": " + x.Message);
        }
    }
}

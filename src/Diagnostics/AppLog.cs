using System.IO;

namespace BravoTra.Diagnostics;

/// <summary>
/// The app's log: time-stamped lines appended to one file in <see cref="Folder"/>.
/// A line that can't be written is dropped; logging never stops the app.
/// </summary>
public static class AppLog
{
    private static readonly object Gate = new();

    /// <summary>RingLight's own logs folder under the user's local app data.</summary>
    public static string Folder { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RingLight", "Logs");

    public static void Info(string message) => Write("INFO", message);

    public static void Warn(string message) => Write("WARN", message);

    private static void Write(string level, string message)
    {
        try
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Folder);
                File.AppendAllText(Path.Combine(Folder, "ringlight.log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}

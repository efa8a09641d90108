using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using BravoTra.Diagnostics;

namespace RingLight.Licensing;

/// <summary>
/// The answer that unlocks the app once a person has bought a key from the shop.
///
/// The shop's server signs a small file (the install code it was made for, the
/// purchase and the date) and hands that back as the person's answer. The app
/// holds only the public half of that key and checks the signature, so a
/// licence file made or edited anywhere else is refused here.
///
/// The answer is saved in the user's own local folder; once activated, the app
/// needs no sign-in and no connection to stay unlocked.
/// </summary>
public sealed class AppLicence
{
    /// <summary>
    /// TrialPeriod uses the same default folder name, so the licence, notice and trial files sit
    /// together.
    /// </summary>
    private const string DefaultFolderName = "RingLight";
    private const string DefaultService = "https://shop.example/api/activate";

    /// <summary>
    /// The shop's page for buying a key.
    /// </summary>
    public const string BuyUrl = "https://shop.example/buy/";

    /// <summary>
    /// The shop's page for fetching the person's key back.
    /// </summary>
    public const string FindKeyUrl = "https://shop.example/key/";

    /// <summary>
    /// Both the activation and the check-in calls give up after 15 seconds. The timeout surfaces as
    /// TaskCanceledException, which each caller catches.
    /// </summary>
    private static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(15);
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// 256 * 1024 = 262,144 bytes. A longer reply fails the read with HttpRequestException and is
    /// handled like a network failure.
    /// </summary>
    private const long MostReplyBytes = 256 * 1024;

    /// <summary>
    /// The raw string literal strips the indentation up to the closing quotes, so ImportFromPem
    /// sees a plain PEM block.
    /// </summary>
    private const string PublicKey = """
        -----BEGIN PUBLIC KEY-----
        MIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEAuffrn/rmY+njK5rDg6DN
        Mc37qNh+GTbCly+jw4IEZ+TFeeDbQKs4/wZRub8VUD3MyzxB9dL9tReD0gzbWhzl
        XqpkkT+t+0uU7cOb6V8yuqHD5X8cpgUQpu78brEeqAsgnOSjV8c7QBACFsVM2Tih
        n3o7ovLknLaCv+F8Y4lNlVSehXuvx+PMMSxjtEd9lcXeMEP9LBNrPIdRUoDb3ECT
        oqfbj/27ucjxUTim2kktQ8MbYCzYux0+ZkraDV/c8Y2Hylf95Pv7qGtp1AUH4o7c
        RPnGhVVftl9rf5gaqL8kxp65+sP/QPCW0HIUjChiZn+yJqAv6TB1WExBj4wF2DQG
        TGE0zHiYnbsZMPZBNhXRCylDzc1fufaiV4x9tv/fdwwKvMKWINEhw1agtQu4/Sjz
        NjDkSOH1F1RhGoFpzPnVJ7RqvaHCVk6l7hj3BaftJvcmRV4PbvcjLEK5mqjoEzji
        y21Qai45NzpOer+ESjrRIbvK/m33yG2Suea0JkQDe1BrAgMBAAE=
        -----END PUBLIC KEY-----
        """;

    // 'licence.json' holds the shop's signed answer; 'licence-notice.txt' holds
    // the single line the status check leaves behind once the shop says the key
    // is no longer active on this PC.
    private readonly string _licencePath;
    private readonly string _noticePath;
    private readonly string _activateUrl;
    private readonly string _checkUrl;

    /// <summary>
    /// A stable answer for this machine (install code): the machine code Windows
    /// keeps in the registry, hashed down. When there is no such code, the
    /// machine's own name does instead.
    /// </summary>
    public static string DeviceId { get; } = MakeDeviceId();

    /// <summary>
    /// <paramref name="folder"/> and <paramref name="service"/> let the tests point
    /// the answer somewhere safe; the app uses its own folder and the real
    /// service.
    /// </summary>
    public AppLicence(string? folder = null, string? service = null)
    {
        folder ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DefaultFolderName);
        _licencePath = Path.Combine(folder, "licence.json");
        _noticePath = Path.Combine(folder, "licence-notice.txt");
        _activateUrl = service ?? DefaultService;
        // The check endpoint is derived from the activate one: ".../api/activate" becomes
        // ".../api/check". A service URL without "activate" in it leaves both the same.
        _checkUrl = _activateUrl.Replace("activate", "check");
    }

    /// <summary>
    /// True once this machine has been activated with a license the shop signed.
    /// Never throws - a copied, edited or unreadable file answers false.
    /// </summary>
    public bool IsOwned
    {
        get
        {
            var licence = Read();
            // Read answers null for a missing or unreadable file. The device check inside Verifies
            // refuses a file carried over from another machine.
            return licence != null && Verifies(licence, DeviceId);
        }
    }

    /// <summary>
    /// The single notice line the status check left behind, if any - written when
    /// the shop says the key is no longer active, and cleared when the next
    /// activation lands on this machine.
    /// </summary>
    public string? Notice
    {
        get
        {
            // An empty file yields an empty string, not null, so callers check the length.
            try { return File.Exists(_noticePath) ? File.ReadAllText(_noticePath) : null; }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
        }
    }

    /// <summary>
    /// Sends <paramref name="key"/> to the shop and, when the shop accepts it and
    /// its signed answer verifies, saves the answer so every later start opens
    /// without asking. <see cref="ActivationResult"/> is the whole answer for the
    /// window to show.
    /// </summary>
    public async Task<ActivationResult> ActivateAsync(string key)
    {
        try
        {
            using var http = new HttpClient { Timeout = ServiceTimeout, MaxResponseContentBufferSize = MostReplyBytes };
            // Only the trimmed key, the hashed device id and the machine name are sent.
            var asked = JsonSerializer.Serialize(new { Key = key.Trim(), Device = DeviceId, Machine = Environment.MachineName });
            using var content = new StringContent(asked, Encoding.UTF8, "application/json");
            using var response = await http.PostAsync(_activateUrl, content);
            // The body is parsed whatever the status code, so a refusal sent with an error status
            // still shows the shop's message. An empty or non-JSON body throws JsonException and
            // lands in the catch below.
            var reply = JsonSerializer.Deserialize<ActivateReply>(await response.Content.ReadAsStringAsync(), Json);
            // The key itself never goes into the log - only the shop's status code
            // and its own message.
            AppLog.Info($"Activation: the shop answered {(int)response.StatusCode}");
            if (reply == null)
                return new(false, "The shop's answer couldn't be read. Try again in a few minutes.");
            if (!reply.Ok)
            {
                AppLog.Info("Activation refused: " + reply.Message);
                return new(false, reply.Message ?? "That key couldn't be activated.");
            }
            // A reply marked Ok must still carry a licence signed for this device; nothing is
            // saved otherwise.
            if (reply.Licence == null || !Verifies(reply.Licence, DeviceId))
            {
                AppLog.Warn("Activation: the shop's license didn't verify");
                return new(false, "The shop's answer couldn't be verified. Make sure RingLight is up to date.");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_licencePath)!);
            await File.WriteAllTextAsync(_licencePath, JsonSerializer.Serialize(reply.Licence));
            // The notice is cleared only after the licence file is written. If the write throws,
            // the old notice stays.
            Delete(_noticePath);
            AppLog.Info("Activated: license saved");
            return new(true, reply.Message ?? "Unlocked.");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException
                                      or IOException or UnauthorizedAccessException)
        {
            // Only the exception type and message are logged, never the key.
            AppLog.Warn("Activation failed: " + ex.GetType().Name + ": " + ex.Message);
            // Every caught failure ends here, including a file write that fails after a good
            // reply.
            return new(false, "The shop couldn't be reached. Check your connection and try again.");
        }
    }

    /// <summary>
    /// Asks the shop whether the saved licence for this machine is still active.
    /// Returns <c>true</c> when it is, and leaves the licence file alone. Returns
    /// <c>false</c> when the shop says it no longer is: the shop's message is saved
    /// as the notice line and the licence file is removed, so the next start
    /// falls back to the trial. Returns <c>null</c> when there is no valid saved
    /// licence, the shop gives no clear answer, or it can't be reached. This never
    /// shows UI itself.
    /// </summary>
    public async Task<bool?> CheckInAsync()
    {
        // Without a valid saved licence there is nothing to ask about, so no request is made.
        var saved = Read();
        if (saved == null || !Verifies(saved, DeviceId))
            return null;
        try
        {
            using var http = new HttpClient { Timeout = ServiceTimeout, MaxResponseContentBufferSize = MostReplyBytes };
            // The body is the saved signed licence itself, not the key.
            using var content = new StringContent(JsonSerializer.Serialize(saved), Encoding.UTF8, "application/json");
            using var response = await http.PostAsync(_checkUrl, content);
            var reply = JsonSerializer.Deserialize<CheckReply>(await response.Content.ReadAsStringAsync(), Json);
            // An unreadable reply, or one with Ok false, leaves the licence untouched.
            if (reply == null || !reply.Ok)
            {
                AppLog.Info($"License check-in: no clear answer ({(int)response.StatusCode})");
                return null;
            }
            if (reply.Active)
            {
                AppLog.Info("License check-in: still active");
                return true;
            }
            AppLog.Info("License check-in: no longer active (" + reply.Reason + "); back to the trial from the next start");
            // The notice is written before the licence is deleted. If the write throws, the
            // licence stays and the call returns null. The folder already exists because the
            // licence was read from it.
            await File.WriteAllTextAsync(_noticePath, reply.Message ?? "This key is no longer on this PC.");
            // A failed delete is swallowed, and the call still returns false.
            Delete(_licencePath);
            return false;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException
                                      or IOException or UnauthorizedAccessException)
        {
            AppLog.Info("License check-in skipped: " + ex.GetType().Name + ": " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Runs once, from the static DeviceId initializer.
    /// </summary>
    private static string MakeDeviceId()
    {
        // The machine's own code from the registry, not serial, board or disk numbers.
        string? machineCode = null;
        try
        {
            // The 64-bit view reads the same value whether the process runs as 32- or 64-bit.
            using var registry = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            using var cryptography = registry.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            // A missing key or a non-string value leaves machineCode null.
            machineCode = cryptography?.GetValue("MachineGuid") as string;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException or PlatformNotSupportedException) { }
        // Without a machine code the id follows the machine name, so renaming the PC changes it
        // and the saved licence stops verifying.
        var source = "ringlight:" + (machineCode ?? Environment.MachineName);
        // Keeps the first 16 of the 32 hash bytes, written as 32 lowercase hex characters.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)).AsSpan(0, 16)).ToLowerInvariant();
    }

    /// <summary>The exact text the shop signs for a license file - the device, purchase and issue date lines, in this order, after the format tag.</summary>
    private static string SignedText(LicenceFile licence) =>
        $"ringlight-licence-v1\ndevice={licence.Device}\npurchase={licence.Purchase}\nissued={licence.Issued}\n";

    private static bool Verifies(LicenceFile licence, string device)
    {
        // A licence for another device is refused before any signature work.
        if (licence.Device != device)
            return false;
        try
        {
            using var key = RSA.Create();
            key.ImportFromPem(PublicKey);
            // The signature covers only SignedText, so changing that text's format makes every
            // saved licence fail. Bad base64 throws FormatException and a null signature throws
            // ArgumentNullException; both answer false.
            return key.VerifyData(Encoding.UTF8.GetBytes(SignedText(licence)), Convert.FromBase64String(licence.Signature),
                HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException or ArgumentException)
        {
            return false;
        }
    }

    private LicenceFile? Read()
    {
        try
        {
            // A file holding JSON null deserializes to null, the same as no file.
            return File.Exists(_licencePath)
                ? JsonSerializer.Deserialize<LicenceFile>(File.ReadAllText(_licencePath), Json)
                : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException) { return null; }
    }

    /// <summary>
    /// File.Delete does nothing for a missing file; other IO or access failures are swallowed.
    /// </summary>
    private static void Delete(string path)
    {
        try { File.Delete(path); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Property names are matched to the JSON case-insensitively through the Json options.
    /// </summary>
    private sealed record LicenceFile(string Device, string Purchase, string Issued, string Signature);
    private sealed record ActivateReply(bool Ok, string? Message, LicenceFile? Licence);
    private sealed record CheckReply(bool Ok, bool Active, string? Reason, string? Message);
}

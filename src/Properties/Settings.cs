/*
 * Holds the user's saved choices in the per-user settings store of System.Configuration: whether
 * the window and ring are kept, the theme overrides, update checking, four preset colours, the
 * last ring as JSON, and the main window's state and position. Each property reads or writes the
 * base class's entry under its own name and casts it. The default attribute supplies the value
 * until something is saved.
 */
using System.Configuration;

namespace RingLight.Properties;

/// <summary>The user's saved choices, kept between starts in the user's own config file.</summary>
internal sealed class Settings : ApplicationSettingsBase
{
    /// <summary>
    /// One shared instance, wrapped by Synchronized so the store can be used from more than one
    /// thread.
    /// </summary>
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    /// <summary>
    /// Read when the main window closes: when false, the window position, ring and colours are not
    /// written, though Save still runs.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("True")]
    public bool PersistRing { get => (bool)this[nameof(PersistRing)]; set => this[nameof(PersistRing)] = value; }

    [UserScopedSetting, DefaultSettingValue("False")]
    public bool IsDarkThemeOverride { get => (bool)this[nameof(IsDarkThemeOverride)]; set => this[nameof(IsDarkThemeOverride)] = value; }

    [UserScopedSetting, DefaultSettingValue("False")]
    public bool IsLightThemeOverride { get => (bool)this[nameof(IsLightThemeOverride)]; set => this[nameof(IsLightThemeOverride)] = value; }

    /// <summary>
    /// The update checker is given a delegate that reads this setting; when it is off, the checker
    /// reports Off instead of asking the feed.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("True")]
    public bool CheckForUpdates { get => (bool)this[nameof(CheckForUpdates)]; set => this[nameof(CheckForUpdates)] = value; }

    // The presets as "#AARRGGBB", defaulting to RingLightViewModel's Default* colours.
    [UserScopedSetting, DefaultSettingValue("#FFD6ECFF")]
    public string CoolColor { get => (string)this[nameof(CoolColor)]; set => this[nameof(CoolColor)] = value; }

    [UserScopedSetting, DefaultSettingValue("#FFFFFFFF")]
    public string BrightColor { get => (string)this[nameof(BrightColor)]; set => this[nameof(BrightColor)] = value; }

    [UserScopedSetting, DefaultSettingValue("#FFFFF1D0")]
    public string WarmColor { get => (string)this[nameof(WarmColor)]; set => this[nameof(WarmColor)] = value; }

    [UserScopedSetting, DefaultSettingValue("#FFFFC45C")]
    public string AmberColor { get => (string)this[nameof(AmberColor)]; set => this[nameof(AmberColor)] = value; }

    // The ring as JSON; empty until a ring is saved.
    [UserScopedSetting, DefaultSettingValue("")]
    public string LastRing { get => (string)this[nameof(LastRing)]; set => this[nameof(LastRing)] = value; }

    // -1: no window state saved yet.
    [UserScopedSetting, DefaultSettingValue("-1")]
    public int LastMainWindowState { get => (int)this[nameof(LastMainWindowState)]; set => this[nameof(LastMainWindowState)] = value; }

    /// <summary>
    /// Written from RestoreBounds on close, so it holds the normal-state position.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("0")]
    public double LastMainWindowTop { get => (double)this[nameof(LastMainWindowTop)]; set => this[nameof(LastMainWindowTop)] = value; }

    [UserScopedSetting, DefaultSettingValue("0")]
    public double LastMainWindowLeft { get => (double)this[nameof(LastMainWindowLeft)]; set => this[nameof(LastMainWindowLeft)] = value; }
}

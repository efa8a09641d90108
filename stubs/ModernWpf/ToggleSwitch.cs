// Stand-in for ModernWpf's ToggleSwitch (no registry serves ModernWpfUI): a check
// box that shows its Header and keeps IsOn, raising Toggled when IsOn changes.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls")]

namespace ModernWpf.Controls;

public class ToggleSwitch : CheckBox
{
    public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(
        nameof(IsOn), typeof(bool), typeof(ToggleSwitch),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, _) => ((ToggleSwitch)d).OnIsOnChanged()));

    public bool IsOn
    {
        get => (bool)GetValue(IsOnProperty);
        set => SetValue(IsOnProperty, value);
    }

    public object Header
    {
        get => Content;
        set => Content = value;
    }

    public event RoutedEventHandler? Toggled;

    // A click flips IsOn; the check mark follows it.
    protected override void OnToggle() => IsOn = !IsOn;

    private void OnIsOnChanged()
    {
        IsChecked = IsOn;
        Toggled?.Invoke(this, new RoutedEventArgs());
    }
}

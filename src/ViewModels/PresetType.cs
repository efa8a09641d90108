/*
 * Four presets with fixed numbers; an unset value defaults to Cool.
 */
namespace RingLight.ViewModels;

public enum PresetType
{
    Cool = 0,
    Bright = 1,
    Warm = 2,
    Amber = 3,
}

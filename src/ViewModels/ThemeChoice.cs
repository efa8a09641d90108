/*
 * Three theme choices; an unset value defaults to System, which is zero.
 */
namespace RingLight.ViewModels;

public enum ThemeChoice
{
    System = 0,
    Dark = 1,
    Light = 2,
}

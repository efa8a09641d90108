namespace RingLight.ViewModels;

public enum ThemeChoice
{
    Auto = 0,
    Dark = 1,
    Light = 2,
}

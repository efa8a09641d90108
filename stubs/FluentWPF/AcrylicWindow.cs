// Stand-in for FluentWPF's AcrylicWindow (no registry serves FluentWPF): a plain
// Window. The acrylic blur is rendering and is not rebuilt here.
using System.Windows;

namespace SourceChord.FluentWPF;

public class AcrylicWindow : Window
{
}

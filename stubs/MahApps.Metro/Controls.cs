// Stand-in for MahApps.Metro (not served by any package registry here): only the two controls
// the client uses, as the plain WPF controls they extend. The Metro look is not reproduced.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>Base class of every client window.</summary>
    public class MetroWindow : Window
    {
    }

    /// <summary>MainWindow's tab host.</summary>
    public class MetroAnimatedTabControl : TabControl
    {
    }
}

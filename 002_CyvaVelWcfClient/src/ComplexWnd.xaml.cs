using MahApps.Metro.Controls;

namespace CyvaVel.WcfClient
{
    public partial class ComplexWnd : MetroWindow
    {
    }
}

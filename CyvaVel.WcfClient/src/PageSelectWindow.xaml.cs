namespace CyvaVel.WcfClient
{
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Interop;
    using MahApps.Metro.Controls;
    using System.Windows.Markup;
    using System.Resources;
    using CyvaVel.WcfCommon.DTO;
    using WcfClient;
    using ClientCore;
    using ClientCore.Service;
    using ClientCore.Caching;

    public partial class SelectWindow : MetroWindow
    {
    }
}

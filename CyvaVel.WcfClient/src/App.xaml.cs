using System.Windows;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Starts the composition root and shows its MainWindow, which hands over to login when no
    /// login is cached.
    /// </summary>
    public partial class App : Application
    {
        private GuyWire guyWire;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            guyWire = new GuyWire();
            guyWire.Wire();
            ((Window)guyWire.GetRoot()).Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            guyWire.Dewire();
            base.OnExit(e);
        }
    }
}

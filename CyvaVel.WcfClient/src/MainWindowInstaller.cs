using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Found by GuyWire.Wire (FromAssembly.This); GetRoot resolves a new MainWindow each time.
    /// </summary>
    public class MainWindowInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(Component.For<MainWindow>().LifestyleTransient());
        }
    }
}

/*
 * Owns a Castle Windsor container. Wire installs every installer found in the current assembly,
 * GetRoot resolves MainWindow from the container, and Dewire disposes the container and clears the
 * reference, so call Wire before GetRoot and Dewire last.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;

namespace CyvaVel.WcfClient
{
    public class GuyWire
    {
        private IWindsorContainer container;

        public GuyWire()
            : this(CreateContainer())
        {
            
        }
        public GuyWire(IWindsorContainer container)
        {
            this.container = container;
        }
        private static IWindsorContainer CreateContainer()
        {
            return new WindsorContainer();
        }
        public void Wire()
        {
            container.Install(Castle.Windsor.Installer.FromAssembly.This());
        }

        public void Dewire()
        {
            // The null check makes a second call to Dewire do nothing.
            if (container != null)
            {
                container.Dispose();
            }
            container = null;
        }

        public System.Windows.UIElement GetRoot()
        {
            return container.Resolve<MainWindow>();
        }

    }
}

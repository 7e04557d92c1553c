/*
 * Hands out one WCF channel to IBusinessService, built from configuration with the application's
 * client credentials attached. Each read of Instance rebuilds the channel and its factory when the
 * channel has faulted, and otherwise returns the open one.
 */
using CyvaVel.WcfCommon;
using System;
using System.ServiceModel;

namespace CyvaVel.WcfClient.ClientCore.Service
{
    public class BusinessServiceFactory:IDisposable
    {
        /// <summary>
        /// Static: every factory instance shares one channel, opened on first access and reused
        /// afterwards.
        /// </summary>
        private static IBusinessService _businessService = null;
        private static ChannelFactory<IBusinessService> _channelFactory = null;

        public IBusinessService Instance
        {
            get
            {
                // A faulted channel cannot be used again, so it and its factory are aborted and
                // the null sends the next block to rebuild them.
                if (_businessService != null && ((IClientChannel)_businessService).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)_businessService).Abort();
                    _channelFactory.Abort();
                    _businessService = null;
                }
                if (_businessService == null)
                {
                    // Reads the endpoint named "BusinessService" from the client configuration.
                    _channelFactory = new ChannelFactory<IBusinessService>("BusinessService");
                    // Added before CreateChannel, which opens the factory and fixes its behaviors.
                    _channelFactory.Endpoint.Behaviors.Add(AppClient.Credentials);
                    _businessService = _channelFactory.CreateChannel();
                    ((IClientChannel)_businessService).Open();
                }
                return _businessService;
            }
        }

        /// <summary>
        /// Leaves the shared channel open for later instances.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

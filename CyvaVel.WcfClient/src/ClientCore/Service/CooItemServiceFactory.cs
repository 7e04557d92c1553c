/*
 * Hands out a WCF client channel for ICooItemService that is built once and reused, then rebuilt
 * from the "CooItemService" endpoint configuration after it faults.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using CyvaVel.WcfCommon;

namespace CyvaVel.WcfClient.ClientCore.Service {
    public class CooItemServiceFactory : IDisposable {
        /// <summary>
        /// Static fields let every factory instance share one channel, created on the first
        /// Instance read.
        /// </summary>
        private static ICooItemService _cooItemService;
        private static ChannelFactory<ICooItemService> _ChannelFactory;
        public ICooItemService Instance {
            get {
                // A faulted channel cannot carry further calls, so it is replaced here rather than
                // returned.
                if (_cooItemService == null || ((ICommunicationObject)_cooItemService).State == CommunicationState.Faulted) {
                    // Abort is used because closing a faulted channel throws.
                    if (_cooItemService != null) {
                        ((ICommunicationObject)_cooItemService).Abort();
                        _ChannelFactory.Abort();
                    }
                    _ChannelFactory = new ChannelFactory<ICooItemService>("CooItemService");
                    // The endpoint behaviors are changed before CreateChannel, so the new channel
                    // picks up these credentials.
                    _ChannelFactory.Endpoint.Behaviors.Add(AppClient.Credentials);
	                var binding = _ChannelFactory.Endpoint.Binding;                 
		            var bindingParameterCollection = new BindingParameterCollection();

                   var quotas = binding.GetProperty<System.Xml.XmlDictionaryReaderQuotas>(bindingParameterCollection);    
	
		          // The raised string-content quota keeps long strings in replies from being
		          // rejected.
		          quotas.MaxStringContentLength = int.MaxValue;

                    // The quota is set before this call, so the channel is created with it.
                    _cooItemService = _ChannelFactory.CreateChannel();
                    ((IClientChannel)_cooItemService).Open();
                }
                return _cooItemService;
            }
        }
        /// <summary>
        /// Dispose releases nothing, so the shared channel and factory stay open for other
        /// instances.
        /// </summary>
        public void Dispose() {
            
        }
    }
}

/*
 * Hands out one WCF channel to the file service and reports that service's configured endpoint
 * address. The factory, channel and address live in static fields, so every instance of this class
 * shares them. Instance builds the factory from the "CooFileService" endpoint configuration,
 * attaches the application's credentials behavior and opens a channel. Address reads the URI from
 * the factory, and creates one without credentials when Instance has not run yet.
 */
using System;
using System.ServiceModel;
using CyvaVel.WcfCommon;

namespace CyvaVel.WcfClient.ClientCore.Service
{
    public class CooFileServiceFactory : IDisposable
    {
        private static ICooFileService _cooFileService = null;

        private static ChannelFactory<ICooFileService> _ChannelFactory = null; 

        /// <summary>
        /// Set once on first read and never cleared, so later reads return that first URI.
        /// </summary>
        private static string address;

        public ICooFileService Instance
        {
            get
            {
                // The first access opens a channel to the "CooFileService" endpoint from the
                // config. Later calls reuse that channel until it faults, then a new one is opened.
                if (_cooFileService != null && ((ICommunicationObject) _cooFileService).State == CommunicationState.Faulted)
                {
                    ((ICommunicationObject) _cooFileService).Abort();
                    _cooFileService = null;
                }
                if (_cooFileService == null)
                {
                    _ChannelFactory = new ChannelFactory<ICooFileService>("CooFileService");
                    // The credentials behavior goes on the endpoint before CreateChannel so the
                    // new channel is built with it.
                    _ChannelFactory.Endpoint.Behaviors.Add(AppClient.Credentials);
                    _cooFileService = _ChannelFactory.CreateChannel();
                    ((IClientChannel) _cooFileService).Open();
                }
                return _cooFileService;
            }
        }


        public string Address
        {
            get
            {
                if (address == null)
                {
                    // When Instance runs later it replaces this factory, so the credentials are
                    // still added there.
                    if (_ChannelFactory == null)
                    {
                        _ChannelFactory = new ChannelFactory<ICooFileService>("CooFileService");
                    }
                    address = _ChannelFactory.Endpoint.Address.Uri.ToString();
                }
                return address;
            }
        }

        public void Dispose()
        {

        }
    }
}

// Stand-in for the business server behind BriviRix (not part of this project): it hosts the four
// contracts of CyvaVel.WcfCommon on localhost over the client's binding, keeps everything in memory
// and files in a folder, and answers only what the client calls.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using CyvaVel.WcfCommon;

namespace CyvaVel.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServerHost.Start(ConfigurationManager.AppSettings["BaseAddress"]);
            Console.WriteLine("Server stand-in listening at " + ServerHost.BaseAddress + " ; press Enter to stop.");
            Console.ReadLine();
            ServerHost.Stop();
        }
    }

    /// <summary>
    /// Opens one ServiceHost per contract at BaseAddress + contract name (BusinessService, CooItemService,
    /// CooFileService, AccountService).
    /// </summary>
    public static class ServerHost
    {
        private static readonly List<ServiceHost> hosts = new List<ServiceHost>();

        public static string BaseAddress { get; private set; }

        public static void Start(string baseAddress)
        {
            BaseAddress = string.IsNullOrEmpty(baseAddress) ? "http://localhost:8731/" : baseAddress.TrimEnd('/') + "/";
            Open(new BusinessService(), typeof(IBusinessService), "BusinessService", TransferMode.Buffered);
            Open(new CooItemService(), typeof(ICooItemService), "CooItemService", TransferMode.Buffered);
            Open(new CooFileService(), typeof(ICooFileService), "CooFileService", TransferMode.Streamed);
            Open(new AccountService(), typeof(IAccountService), "AccountService", TransferMode.Buffered);
        }

        public static void Stop()
        {
            foreach (ServiceHost host in hosts)
            {
                host.Close();
            }
            hosts.Clear();
        }

        private static void Open(object service, Type contract, string name, TransferMode transferMode)
        {
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(contract, CreateBinding(transferMode), new Uri(BaseAddress + name));
            host.Open();
            hosts.Add(host);
        }

        /// <summary>
        /// The client's customBinding: the project's encoder with GZip and no encryption, over http, large quotas.
        /// </summary>
        public static Binding CreateBinding(TransferMode transferMode)
        {
            var encoding = new ServerMessageEncodingBindingElement { ContentCompression = ContentCompressionType.GZip };
            var transport = new HttpTransportBindingElement
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                MaxBufferPoolSize = int.MaxValue,
                TransferMode = transferMode
            };
            var binding = new CustomBinding(encoding, transport);
            binding.SendTimeout = binding.ReceiveTimeout = TimeSpan.FromMinutes(10);
            return binding;
        }
    }
}

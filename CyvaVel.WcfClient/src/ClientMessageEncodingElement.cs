/*
 * Configuration element that lets the client encoding binding element be declared in config; the
 * binding element is created empty and then filled by ApplyConfiguration.
 */
using System;
using CyvaVel.WcfCommon;
using System.ServiceModel.Channels;

namespace CyvaVel.WcfClient
{
    public class ClientMessageEncodingElement : CommonMessageEncodingElement
    {
        protected override BindingElement CreateBindingElement()
        {
            var element = new ClientMessageEncodingBindingElement();
            ApplyConfiguration(element);
            return element;
        }

        public override Type BindingElementType
        {
            get { return typeof(ClientMessageEncodingBindingElement); }
        }
    }
}

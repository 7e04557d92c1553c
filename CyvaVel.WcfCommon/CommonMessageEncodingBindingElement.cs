using System;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;

namespace CyvaVel.WcfCommon
{
    /// <summary>
    /// Binding element of the compressing/encrypting encoder. It wraps an inner encoding element
    /// (text by default) whose encoder the derived class wraps in CreateMessageEncoderFactory.
    /// </summary>
    public abstract class CommonMessageEncodingBindingElement : MessageEncodingBindingElement
    {
        protected MessageEncodingBindingElement innerBindingElement;

        private string contentEncoding;

        protected CommonMessageEncodingBindingElement()
            : this(new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8))
        {
        }

        protected CommonMessageEncodingBindingElement(MessageEncodingBindingElement messageEncoderBindingElement)
        {
            if (messageEncoderBindingElement == null)
            {
                throw new ArgumentNullException("messageEncoderBindingElement");
            }
            innerBindingElement = messageEncoderBindingElement;
        }

        public ContentCompressionType ContentCompression { get; set; }

        public ContentEncryptionType ContentEncryption { get; set; }

        /// <summary>
        /// Character encoding name (e.g. "utf-8") the inner text encoder writes with; null keeps
        /// the inner element's own setting.
        /// </summary>
        public string ContentEncoding
        {
            get { return contentEncoding; }
            set
            {
                contentEncoding = value;
                var text = innerBindingElement as TextMessageEncodingBindingElement;
                if (text != null && !string.IsNullOrEmpty(value))
                {
                    text.WriteEncoding = Encoding.GetEncoding(value);
                }
            }
        }

        public override MessageVersion MessageVersion
        {
            get { return innerBindingElement.MessageVersion; }
            set { innerBindingElement.MessageVersion = value; }
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelFactory<TChannel>();
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelListener<TChannel>();
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            context.BindingParameters.Add(this);
            return context.CanBuildInnerChannelListener<TChannel>();
        }

        /// <summary>
        /// Reader quotas are the inner element's, so callers that raise them reach the real encoder.
        /// </summary>
        public override T GetProperty<T>(BindingContext context)
        {
            if (typeof(T) == typeof(XmlDictionaryReaderQuotas))
            {
                return innerBindingElement.GetProperty<T>(context);
            }
            return base.GetProperty<T>(context);
        }
    }
}

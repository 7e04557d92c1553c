using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Who is calling: set at login and from the cached login ("companyId:userName" and the password).
    /// </summary>
    public static class AppClient
    {
        public static readonly AppClientCredentials Credentials = new AppClientCredentials();
    }

    /// <summary>
    /// Added to the endpoint of each service factory. Every request carries the current UserName
    /// and Password as the message headers "UserName" and "Password" in HeaderNamespace, read at
    /// sending time, so a new login or password also reaches the static channels opened before.
    /// A request made before any login carries neither.
    /// </summary>
    public class AppClientCredentials : IEndpointBehavior, IClientMessageInspector
    {
        public const string HeaderNamespace = "http://CyvaVel.WcfCommon";

        public string UserName { get; set; }

        public string Password { get; set; }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // Before any login there is no one to name: the request goes without the headers.
            if (UserName != null)
            {
                request.Headers.Add(MessageHeader.CreateHeader("UserName", HeaderNamespace, UserName));
                request.Headers.Add(MessageHeader.CreateHeader("Password", HeaderNamespace, Password ?? string.Empty));
            }
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}

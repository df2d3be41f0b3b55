// Stand-in for System.ServiceModel.Web.WebFaultException<T>, which Mono's WCF lacks, and the error
// handler that the start adds so that a client gets the status code the service chose and the
// detail as JSON. Compiled into the service, where it takes the place of the framework's type.
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace System.ServiceModel.Web
{
    public class WebFaultException<T> : FaultException<T>
    {
        public WebFaultException(T detail, HttpStatusCode statusCode)
            : base(detail)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }

    /// <summary>
    /// The web behavior of an endpoint, whose error handler answers a WebFaultException with its status
    /// code and its detail as JSON.
    /// </summary>
    public class WebFaultHttpBehavior : WebHttpBehavior
    {
        protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            base.AddServerErrorHandlers(endpoint, endpointDispatcher);
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new WebFaultErrorHandler());
        }
    }

    internal class WebFaultErrorHandler : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            Type errorType = error.GetType();
            if (!errorType.IsGenericType || errorType.GetGenericTypeDefinition() != typeof(WebFaultException<>))
                return;

            object detail = errorType.GetProperty("Detail").GetValue(error, null);
            fault = Message.CreateMessage(version, null, detail, new DataContractJsonSerializer(detail.GetType()));
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));

            HttpResponseMessageProperty response = new HttpResponseMessageProperty();
            response.StatusCode = (HttpStatusCode)errorType.GetProperty("StatusCode").GetValue(error, null);
            response.Headers[HttpResponseHeader.ContentType] = "application/json; charset=utf-8";
            fault.Properties.Add(HttpResponseMessageProperty.Name, response);
        }
    }
}

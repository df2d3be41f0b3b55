using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Threading;
using log4net.Config;
using Brabefen.StoragePoint.TivoliStorage.Contractors;
using Brabefen.StoragePoint.TivoliStorage.Services;

namespace Brabefen.StoragePoint.TivoliStorage
{
    /// <summary>
    /// The start: serves TivoliCRUD and TivoliFeatures under the base URL given until stopped.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Largest request body accepted: documents of several MB.
        /// </summary>
        const int MaxRequestBytes = 256 * 1024 * 1024;

        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: Brabefen.StoragePoint.TivoliStorage.exe BASE_URL   (e.g. http://localhost:8080/)");
                Environment.Exit(2);
            }
            BasicConfigurator.Configure();
            Uri baseAddress = new Uri(args[0]);
            using (WebServiceHost crud = Open(typeof(TivoliCRUD), typeof(ITivoliCRUD), baseAddress))
            using (WebServiceHost features = Open(typeof(TivoliFeatures), typeof(ITivoliFeatures), baseAddress))
            {
                Console.WriteLine("Serving TivoliCRUD and TivoliFeatures on {0}", baseAddress);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>
        /// Opens the service under the base URL. One HTTP prefix can't be opened twice, so each service
        /// listens under the first path segments of its own URI templates, with one endpoint for each.
        /// </summary>
        public static WebServiceHost Open(Type serviceType, Type contractType, Uri baseAddress)
        {
            WebServiceHost host = new WebServiceHost(serviceType, baseAddress);
            IEnumerable<string> firstSegments = contractType.GetMethods()
                .Select(operation => operation.GetCustomAttribute<WebGetAttribute>()?.UriTemplate ?? operation.GetCustomAttribute<WebInvokeAttribute>().UriTemplate)
                .Select(uriTemplate => uriTemplate.Split('/', '?')[0])
                .Distinct();
            foreach (string firstSegment in firstSegments)
            {
                // Mono opens one listener for each binding instance, so each endpoint gets its own.
                WebHttpBinding binding = new WebHttpBinding
                {
                    MaxReceivedMessageSize = MaxRequestBytes,
                    MaxBufferSize = MaxRequestBytes,
                    TransferMode = TransferMode.Streamed
                };
                ServiceEndpoint endpoint = host.AddServiceEndpoint(contractType, binding, "", new Uri(baseAddress, firstSegment + "/"));
                endpoint.EndpointBehaviors.Add(new WebFaultHttpBehavior());
            }
            host.Open();
            return host;
        }
    }
}

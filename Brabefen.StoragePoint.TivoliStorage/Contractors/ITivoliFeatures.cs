using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Brabefen.StoragePoint.TivoliStorage.Contractors
{
    /// <summary>
    /// WCF REST contract: every operation is an HTTP GET whose result is a bare JSON boolean.
    /// Credentials travel in the query string, so callers must URL-encode the base64 text, since
    /// '+', '/' and '=' are otherwise altered. The route strings, including "FILEEXITS", are what
    /// clients call.
    /// </summary>
    [ServiceContract]
    public interface ITivoliFeatures
    {
        /// <summary>
        /// Put the file on hold into Tivoli
        /// </summary>
        /// <param name="credentials">Credentials informate into JSon format with base64 encode</param>
        /// <returns>Result of the hold operation</returns>
        [OperationContract]
        [WebGet(UriTemplate = "FEATURES/HOLD?credentials={credentials}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        bool Hold(string credentials);

        /// <summary>
        /// Release the hold of the file into Tivoli
        /// </summary>
        /// <param name="credentials">Credentials informate into JSon format with base64 encode</param>
        /// <returns>Result of the release operation</returns>
        [OperationContract]
        [WebGet(UriTemplate = "FEATURES/RELEASE?credentials={credentials}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        bool Release(string credentials);

        /// <summary>
        /// Checj if the file exits into Tivoli 
        /// </summary>
        /// <param name="credentials">Credentials to connect with Tivoli</param>
        /// <returns>True o false depending of the existing of the file</returns>
        [OperationContract]
        [WebGet(UriTemplate = "FILEEXITS/?credentials={credentials}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        bool FileExits(string credentials);
    }
}

using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Brabefen.StoragePoint.TivoliStorage.Contractors
{
    [ServiceContract]
    public interface ITivoliCRUD
    {
        /// <summary>
        /// Backup the file into Tivoli
        /// </summary>
        /// <param name="credentials">Credentials to connect with Tivoli</param>
        /// <param name="newData">Stream of the file</param>
        /// <returns>Name of the file that has be imported to Tivoli</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "TIVOLICRUD?credentials={credentials}", ResponseFormat = WebMessageFormat.Json)]
        string BackupOperation(string credentials, Stream newData);

        /// <summary>
        /// Retrieve the file from Tivoli
        /// </summary>
        /// <param name="credentials">Credentials to connect with Tivoli</param>
        /// <returns>Stream of the document</returns>
        [OperationContract]
        [WebGet(UriTemplate = "TIVOLICRUD/GET/?credentials={credentials}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        Stream RetrieveFile(string credentials);

        /// <summary>
        /// Update the file into Tivoli
        /// </summary>
        /// <param name="credentials">Credentials to connect with Tivoli</param>
        /// <param name="updateData">The new Stream of the file</param>
        [WebInvoke(Method = "PUT", UriTemplate = "TIVOLICRUD?credentials={credentials}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        void UpdateFile(string credentials, Stream updateData);

        /// <summary>
        /// Delete the file into Tivoli
        /// </summary>
        /// <param name="credentials">Credentials to connect with Tivoli</param>
        [WebInvoke(Method = "DELETE", UriTemplate = "TIVOLICRUD?credentials={credentials}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        void DeleteFile(string credentials);

        /// <summary>
        /// TestConnection
        /// </summary>
        /// <param name="credentials">Credentials to connect with Tivoli</param>
        /// <returns>True of false if the connection is well</returns>
        [WebGet(UriTemplate = "TESTCONNECTION/?credentials={credentials}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        bool TestConnection(string credentials);

        /// <summary>
        /// Get the session information from Tivoli
        /// </summary>
        /// <param name="credentials">Credentials informate into JSon format with base64 encode</param>
        /// <returns>Session information</returns>
        [OperationContract]
        [WebGet(UriTemplate = "GETSESSIONINFORMATION/?credentials={credentials}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        string GetSessionInformation(string credentials);
    }
}

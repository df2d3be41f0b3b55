/*
 * Serves hold, release and existence checks for a stored object by decoding the Base64 JSON
 * credentials into a TivoliRequest and calling the static TivoliConnector. Hold and Release share
 * one connector method and differ only in the event constant passed, while FileExits is serialized
 * by a static lock. Failures are logged and returned as HTTP 500 faults carrying a
 * TivoliExceptionREST; FileExits also removes its entry from the shared CacheTsm cache before
 * doing so.
 */
using log4net;
using Brabefen.StoragePoint.TivoliStorage.Contractors;
using Brabefen.StoragePoint.TivoliStorage.ICRUDConnector;
using Brabefen.StoragePoint.TivoliStorage.Resources;
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Brabefen.StoragePoint.TivoliStorage.Services
{
    /// <summary>
    /// Single concurrency limits each session's instance to one call at a time; calls from
    /// different sessions can still overlap, and only FileExits adds a static lock against that.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    public class TivoliFeatures : ITivoliFeatures
    {
        /// <summary>
        /// Logger
        /// </summary>
        static readonly ILog logger = LogManager.GetLogger(typeof(TivoliCRUD));

        /// <summary>
        /// This is a different object from the lock of the same name in TivoliCRUD, so existence
        /// checks through the two services can run at the same time.
        /// </summary>
        static object mutextFileExits = new object();

        static string formatLog = TivoliRESTConstants.FORMAT_LOG_TIVOLI_REST_APP;

        /// <summary>
        /// Put the file on hold into Tivoli
        /// </summary>
        /// <param name="credentials">Credentials informate into JSon format with base64 encode</param>
        /// <returns>Result of the hold operation</returns>
        public bool Hold(string credentials)
        {
            // Decoding sits outside the try, so malformed credentials are not logged or wrapped
            // into a TivoliExceptionREST here.
            TivoliRequest tivoliRequest = HelperFunctions.JsonDeserialize<TivoliRequest>(HelperFunctions.Base64Decode(credentials));

            try
            {
                // The connector's boolean result is returned as is; a thrown exception becomes a
                // 500 fault rather than false.
                return TivoliConnector.HoldOrRelease(tivoliRequest, TivoliRESTConstants.TSM_EVENT_HOLD_OBJECT);
            }
            catch (Exception ex)
            {
                logger.Error(string.Format(formatLog, TivoliRESTConstants.TEST_CONNECTION_LOG_EXCEPTION, ex.Message), ex);
                TivoliExceptionREST exceptionREST = new TivoliExceptionREST(TivoliRESTConstants.TEST_CONNECTION_TIVOLI_REST_EXCEPTION, ex.Message);
                throw new WebFaultException<TivoliExceptionREST>(exceptionREST, HttpStatusCode.InternalServerError);
            }

        }

        /// <summary>
        /// Release the hold of the file into Tivoli
        /// </summary>
        /// <param name="credentials">Credentials informate into JSon format with base64 encode</param>
        /// <returns>Result of the release operation</returns>
        public bool Release(string credentials)
        {
            TivoliRequest tivoliRequest = HelperFunctions.JsonDeserialize<TivoliRequest>(HelperFunctions.Base64Decode(credentials));

            try
            {
                // Same call as Hold, with the release event constant in place of the hold one.
                return TivoliConnector.HoldOrRelease(tivoliRequest, TivoliRESTConstants.TSM_EVENT_RELEASE_OBJECT);
            }
            catch (Exception ex)
            {
                logger.Error(string.Format(formatLog, TivoliRESTConstants.TEST_CONNECTION_LOG_EXCEPTION, ex.Message), ex);
                TivoliExceptionREST exceptionREST = new TivoliExceptionREST(TivoliRESTConstants.TEST_CONNECTION_TIVOLI_REST_EXCEPTION, ex.Message);
                throw new WebFaultException<TivoliExceptionREST>(exceptionREST, HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Checj if the file exits into Tivoli 
        /// </summary>
        /// <param name="credentials">Credentials to connect with Tivoli</param>
        /// <returns>True o false depending of the existing of the file</returns>
        public bool FileExits(string credentials)
        {
            TivoliRequest tivoliRequest = HelperFunctions.JsonDeserialize<TivoliRequest>(HelperFunctions.Base64Decode(credentials));

            try
            {
                lock (mutextFileExits)
                {
                    logger.Info(
                    string.Format(TivoliRESTConstants.FILE_EXITS_REST_OPERATION,
                            tivoliRequest.ToString()));

                    // Returning inside the lock releases it as soon as the connector answers.
                    return TivoliConnector.FileExits(tivoliRequest);
                }
            }
            catch (Exception ex)
            {
                // The cache key is built from the request's user name and password, so after a
                // failure a later lookup with the same credentials will not find the removed
                // entry.
                ICRUDConnector.CacheTsm.CacheTsmInstance.Remove(
                    string.Format(
                        TivoliRESTConstants.KEY_FILEEXTIS,
                        tivoliRequest.UserName, tivoliRequest.Password));
                logger.Error(string.Format(formatLog, TivoliRESTConstants.FILE_EXIT_LOG_EXCEPTION, ex.Message), ex);
                logger.Error(string.Format(formatLog, TivoliRESTConstants.FILE_EXIT_LOG_EXCEPTION, ex.StackTrace), ex);
                TivoliExceptionREST exceptionREST = new TivoliExceptionREST(TivoliRESTConstants.FILE_EXIT_LOG_EXCEPTION, ex.Message);
                // The same constant serves as both the log prefix above and the fault's
                // identifier.
                throw new WebFaultException<TivoliExceptionREST>(exceptionREST, HttpStatusCode.InternalServerError);
            }
        }
    }
}

/*
 * Exposes the REST operations of ITivoliCRUD by decoding each credentials argument from Base64
 * JSON into a TivoliRequest and handing it to the static TivoliConnector. Retrieve, backup, delete
 * and existence checks each hold their own static lock, while TestConnection and
 * GetSessionInformation take none. Every connector failure is logged and returned to the client as
 * a WebFaultException carrying a TivoliExceptionREST. UpdateFile composes the other operations: it
 * reads the stored document, deletes it, backs up the new data, and writes the old data back if
 * that backup fails.
 */
using log4net;
using Brabefen.StoragePoint.TivoliStorage.Contractors;
using Brabefen.StoragePoint.TivoliStorage.ICRUDConnector;
using Brabefen.StoragePoint.TivoliStorage.Resources;
using System;
using System.IO;
using System.Net;
using System.Runtime.Caching;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Brabefen.StoragePoint.TivoliStorage.Services
{
    /// <summary>
    /// With Multiple concurrency, one session's instance can run several calls at once; the static
    /// locks below are shared by every instance, so they are what orders access to the connector
    /// across sessions.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class TivoliCRUD : ITivoliCRUD
    {
        /// <summary>
        /// Logger
        /// </summary>
        static readonly ILog logger = LogManager.GetLogger(typeof(TivoliCRUD));

        /// <summary>
        /// Shared by every catch block, filled with an operation prefix and then either the
        /// exception message or its stack trace.
        /// </summary>
        static string formatLog = TivoliRESTConstants.FORMAT_LOG_TIVOLI_REST_APP;

        /// <summary>
        /// One lock per operation kind: a retrieve and a backup can run at the same time, but two
        /// retrieves cannot.
        /// </summary>
        static object mutexRetrieve = new object();
        static object mutexSave = new object();
        static object mutextDelete = new object();
        /// <summary>
        /// This object is separate from the lock of the same name in TivoliFeatures, so the two
        /// FileExits operations do not exclude each other.
        /// </summary>
        static object mutextFileExits = new object();

        /// <summary>
        /// Retrieve the file from Tivoli
        /// </summary>
        /// <param name="credentials">Credentials to connect with Tivoli</param>
        /// <returns>Stream information with the file</returns>
        public Stream RetrieveFile(string credentials)
        {
            // Decoding sits outside the try, so a malformed Base64 or JSON credentials string is
            // not logged or wrapped into a TivoliExceptionREST by this method.
            TivoliRequest tivoliRequest = HelperFunctions.JsonDeserialize<TivoliRequest>(HelperFunctions.Base64Decode(credentials));

            try
            {
                lock (mutexRetrieve)
                {
                    logger.Info(
                    string.Format(TivoliRESTConstants.RETRIEVE_REST_OPERATION,
                            tivoliRequest.ToString()));
                    // The lock is released on return, so it covers only the Restore call and not
                    // the later reading of the returned stream.
                    return TivoliConnector.Restore(tivoliRequest);
                }
            }
            catch (Exception ex)
            {
                logger.Error(string.Format(formatLog, TivoliRESTConstants.RETRIEVE_LOG_EXCEPTION, ex.Message), ex);
                logger.Error(string.Format(formatLog, TivoliRESTConstants.RETRIEVE_LOG_EXCEPTION, ex.StackTrace), ex);
                TivoliExceptionREST exceptionREST = new TivoliExceptionREST(TivoliRESTConstants.RETRIEVE_TIVOLI_REST_EXCEPTION, ex.Message);
                // Any connector failure reaches the client as HTTP 500, with the original message
                // inside the TivoliExceptionREST.
                throw new WebFaultException<TivoliExceptionREST>(exceptionREST, HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Backup the file into Tivoli
        /// </summary>
        /// <param name="credentials">Credentials to connect with Tivoli</param>
        /// <returns>Name of the file</returns>
        public string BackupOperation(string credentials, System.IO.Stream sourceData)
        {
            TivoliRequest tivoliRequest = HelperFunctions.JsonDeserialize<TivoliRequest>(HelperFunctions.Base64Decode(credentials));

            try
            {
                lock (mutexSave)
                {
                    logger.Info(
                            string.Format(
                                TivoliRESTConstants.BACKUP_REST_OPERATION, tivoliRequest.ToString()));
                    TivoliConnector.Backup(tivoliRequest, sourceData);
                    // The name returned is the TivoliPath from the decoded request, not a value
                    // reported back by Backup.
                    return tivoliRequest.TivoliPath;
                }
            }
            catch (Exception ex)
            {
                logger.Error(string.Format(formatLog, TivoliRESTConstants.BACKUP_LOG_EXCEPTION, ex.Message), ex);
                logger.Error(string.Format(formatLog, TivoliRESTConstants.BACKUP_LOG_EXCEPTION, ex.StackTrace), ex);
                TivoliExceptionREST exceptionREST = new TivoliExceptionREST(TivoliRESTConstants.BACKUP_TIVOLI_REST_EXCEPTION, ex.Message);
                throw new WebFaultException<TivoliExceptionREST>(exceptionREST, HttpStatusCode.InternalServerError);

            }
        }

        /// <summary>
        /// TestConnection
        /// </summary>
        /// <param name="credentials">Credentials to connect with Tivoli</param>
        /// <returns>True of false if the connection is well</returns>
        public bool TestConnection(string credentials)
        {
            TivoliRequest tivoliRequest = HelperFunctions.JsonDeserialize<TivoliRequest>(HelperFunctions.Base64Decode(credentials));

            try
            {
                logger.Info(
                    string.Format(TivoliRESTConstants.TEST_CONNECTION_REST_OPERATION,
                            tivoliRequest.ToString()));
                // No lock is taken here; only the user name and password from the request are
                // used.
                TivoliConnector.TestConnection(tivoliRequest.UserName, tivoliRequest.Password);
                // True is the only value this method returns; a failed connection surfaces as a
                // 401 fault instead of false.
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(string.Format(formatLog, TivoliRESTConstants.TEST_CONNECTION_LOG_EXCEPTION, ex.Message), ex);
                logger.Error(string.Format(formatLog, TivoliRESTConstants.TEST_CONNECTION_LOG_EXCEPTION, ex.StackTrace), ex);
                TivoliExceptionREST exceptionREST = new TivoliExceptionREST(TivoliRESTConstants.TEST_CONNECTION_TIVOLI_REST_EXCEPTION, ex.Message);
                throw new WebFaultException<TivoliExceptionREST>(exceptionREST, HttpStatusCode.Unauthorized);
            }
        }

        /// <summary>
        /// Update and existing file into Tivoli
        /// </summary>
        /// <param name="credentials">Credentials to connect with Tivoli</param>
        /// <param name="updateData">The new Stream of the file</param>
        public void UpdateFile(string credentials, Stream updateData)
        {
            try
            {
                // Decoding is inside the try here, so malformed credentials also end up as a 500
                // fault.
                TivoliRequest stored = HelperFunctions.JsonDeserialize<TivoliRequest>(HelperFunctions.Base64Decode(credentials));
                logger.Info(
                    string.Format(TivoliRESTConstants.UPDATE_REST_OPERATION,
                            stored.ToString()));
                // The stored document is read before the delete, so that it is backed up again
                // when the new one fails.
                string storedType = stored.AdditionalValues[TivoliRESTConstants.TSM_DELETE_TYPE].Contains("Backup") ? "Backup" : "Archive";
                // Restore and backup types both follow the delete type: a delete type containing
                // "Backup" sets both to "Backup", and any other value sets both to "Archive".
                stored.AdditionalValues[TivoliRESTConstants.TSM_RESTORE_TYPE] = storedType;
                stored.AdditionalValues[TivoliRESTConstants.TSM_BACKUP_TYPE] = storedType;
                // RetrieveFile accepts only Base64 JSON, so the modified request is re-encoded;
                // that call takes its own lock, and no lock is held across the whole update.
                Stream storedData = this.RetrieveFile(HelperFunctions.Base64Encode(HelperFunctions.JsonSerializer(stored)));
                // The stored request carries the old length, so the restoring backup in the catch
                // below sends it with the old data; this needs a stream that reports its Length.
                stored.AdditionalValues[TivoliRESTConstants.LENGTH_BACKUP_KEY] = storedData.Length.ToString();
                // Deletion and the new backup use the caller's original credentials, not the
                // modified copy.
                this.DeleteFile(credentials);
                try
                {
                    this.BackupOperation(credentials, updateData);
                }
                catch
                {
                    // If writing the old data back also fails, that exception replaces the
                    // original one; otherwise the original failure is rethrown.
                    this.BackupOperation(HelperFunctions.Base64Encode(HelperFunctions.JsonSerializer(stored)), storedData);
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Faults raised by the inner calls are WebFaultExceptions too, and they are
                // wrapped again here into one new 500 fault rather than passed through unchanged.
                logger.Error(string.Format(formatLog, TivoliRESTConstants.UPDATE_LOG_EXCEPTION, ex.StackTrace), ex);
                TivoliExceptionREST exceptionREST = new TivoliExceptionREST(TivoliRESTConstants.TEST_CONNECTION_TIVOLI_REST_EXCEPTION, ex.Message);
                throw new WebFaultException<TivoliExceptionREST>(exceptionREST, HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Delete the file into Tivoli
        /// </summary>
        /// <param name="credentials">Credentials to connect with Tivoli</param>
        public void DeleteFile(string credentials)
        {
            TivoliRequest tivoliRequest = HelperFunctions.JsonDeserialize<TivoliRequest>(HelperFunctions.Base64Decode(credentials));

            try
            {
                lock (mutextDelete)
                {
                    logger.Info(
                    string.Format(TivoliRESTConstants.DELETE_REST_OPERATION,
                            tivoliRequest.ToString()));
                    TivoliConnector.DeleteFile(tivoliRequest);
                }
            }
            catch (Exception ex)
            {
                logger.Error(string.Format(formatLog, TivoliRESTConstants.DELETE_LOG_EXCEPTION, ex.Message), ex);
                logger.Error(string.Format(formatLog, TivoliRESTConstants.DELETE_LOG_EXCEPTION, ex.StackTrace), ex);
                TivoliExceptionREST exceptionREST = new TivoliExceptionREST(TivoliRESTConstants.DELETE_TIVOLI_REST_EXCEPTION, ex.Message);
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

                    // The lock covers the log entry and the connector call together.
                    return TivoliConnector.FileExits(tivoliRequest);
                }
            }
            catch (Exception ex)
            {
                logger.Error(string.Format(formatLog, TivoliRESTConstants.FILE_EXIT_LOG_EXCEPTION, ex.Message), ex);
                logger.Error(string.Format(formatLog, TivoliRESTConstants.FILE_EXIT_LOG_EXCEPTION, ex.StackTrace), ex);
                TivoliExceptionREST exceptionREST = new TivoliExceptionREST(TivoliRESTConstants.FILE_EXIT_LOG_EXCEPTION, ex.Message);
                throw new WebFaultException<TivoliExceptionREST>(exceptionREST, HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Get the session information from Tivoli
        /// </summary>
        /// <param name="credentials">Credentials informate into JSon format with base64 encode</param>
        /// <returns>Session information</returns>
        public string GetSessionInformation(string credentials)
        {
            TivoliRequest tivoliRequest = HelperFunctions.JsonDeserialize<TivoliRequest>(HelperFunctions.Base64Decode(credentials));

            try
            {
                // Neither a lock nor an info log is used for this call.
                return TivoliConnector.GetSessionInformation(tivoliRequest);
            }
            catch (Exception ex)
            {
                logger.Error(string.Format(formatLog, TivoliRESTConstants.TEST_CONNECTION_LOG_EXCEPTION, ex.Message), ex);
                logger.Error(string.Format(formatLog, TivoliRESTConstants.TEST_CONNECTION_LOG_EXCEPTION, ex.StackTrace), ex);
                TivoliExceptionREST exceptionREST = new TivoliExceptionREST(TivoliRESTConstants.TEST_CONNECTION_TIVOLI_REST_EXCEPTION, ex.Message);
                throw new WebFaultException<TivoliExceptionREST>(exceptionREST, HttpStatusCode.InternalServerError);
            }

        }
    }


}

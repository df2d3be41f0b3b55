/*
 * Carries out backup, restore, delete, existence check and hold/release for a request through
 * TsmSession objects. Each operation first asks GetSessionFromClient for a session cached per
 * user, password and operation, so repeated calls reuse one connection. If the cached attempt
 * throws, backup, restore, delete and the existence check drop that cache entry and retry once on
 * a fresh session, which is disposed afterwards; hold/release has no retry. The private helpers
 * read object type and length from the request's AdditionalValues and drive the library's readers
 * and writers.
 */
using Melretro.IO;
using Melretro.IO.TSM;
using Melretro.IO.TSM_STP;
using Brabefen.StoragePoint.TivoliStorage.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;

namespace Brabefen.StoragePoint.TivoliStorage.ICRUDConnector
{

    public static class TivoliConnector
    {
        private static CacheTsm cacheTsmInstance = CacheTsm.CacheTsmInstance;
        /// <summary>
        /// One static lock serializes the check-then-create step in GetSessionFromClient, so two
        /// requests with the same key cannot both create a session.
        /// </summary>
        private static object mutexSession = new object();

        public static void Backup(TivoliRequest writerResource, Stream backupData)
        {
            TsmSession session;
            // The retry sends the input again from where it started, so an input that can't seek
            // back there is read into memory first.
            if (!backupData.CanSeek)
            {
                MemoryStream copy = new MemoryStream();
                backupData.CopyTo(copy);
                copy.Position = 0;
                backupData = copy;
            }
            // start is where the retry rewinds to, so a caller's stream positioned partway along
            // is resent from that point, not from zero.
            long start = backupData.Position;
            try
            {
                session = GetSessionFromClient(writerResource.UserName, writerResource.Password, TivoliRESTConstants.KEY_BACKUP);
                BackupData(session, writerResource, backupData);

            }
            catch (Exception exception)
            {
                // A transaction-aborted error is wrapped in STPException and rethrown with no
                // retry and no cache removal.
                if (exception.Message.Contains("ANS0278S (RC157)  The transaction will be aborted."))
                {
                    throw new STPException(exception);
                }

                // Removing the key makes the next call build a new cached session; the retry
                // itself uses a separate session that is never cached.
                cacheTsmInstance.Remove(string.Format(TivoliRESTConstants.KEY_BACKUP, writerResource.UserName, writerResource.Password));
                backupData.Position = start;
                session = StorageSession.InitializeClientSession(writerResource.UserName, writerResource.Password, false);
                try
                {
                    BackupData(session, writerResource, backupData);
                }
                finally
                {
                    // The retry session is disposed even when the second attempt throws, and that
                    // exception then reaches the caller.
                    if (session != null)
                        session.Dispose();
                }

            }

        }

        /// <summary>
        /// Opens a one-off session outside the cache; any exception from opening it reaches the
        /// caller, and a session that has a handle is closed at once.
        /// </summary>
        public static void TestConnection(string loginClient, string password)
        {
            TsmSession temporalSession = StorageSession.InitializeClientSession(loginClient, password, false);
            if (temporalSession.TsmSessionHandle != null)
            {
                temporalSession.Close();
            }

        }

        public static Stream Restore(TivoliRequest readerResource)
        {
            Stream result;
            TsmSession session;

            try
            {
                session = GetSessionFromClient(readerResource.UserName, readerResource.Password, TivoliRESTConstants.KEY_RESTORE);
                // RestoreData copies the whole object into memory, so the returned stream stays
                // readable after the retry path disposes its session.
                result = RestoreData(session, readerResource);
            }
            catch (Exception)
            {
                cacheTsmInstance.Remove(string.Format(TivoliRESTConstants.KEY_RESTORE, readerResource.UserName, readerResource.Password));
                session = StorageSession.InitializeClientSession(readerResource.UserName, readerResource.Password, false);
                try
                {
                    result = RestoreData(session, readerResource);


                }
                finally
                {
                    if (session != null)
                        session.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Under the static lock, looks up the session for the formatted key and creates and caches
        /// a new one when none exists or the cached one has CallDispose set. For example, user "u"
        /// and password "p" with KEY_RESTORE give the key "u_p_Restore".
        /// </summary>
        public static TsmSession GetSessionFromClient(string loginClient, string password, string keyFormat)
        {
            try
            {
                Monitor.Enter(mutexSession);

                string key = string.Format(keyFormat, loginClient, password);
                TsmSession temporalSession = cacheTsmInstance.Get(key);

                if (temporalSession == null)
                {
                    cacheTsmInstance.Add(key, StorageSession.InitializeClientSession(loginClient, password, false));
                    temporalSession = cacheTsmInstance.Get(key);

                }
                else if (temporalSession.CallDispose)
                {
                    // Remove closes or queues the old session before its replacement is added
                    // under the same key.
                    cacheTsmInstance.Remove(key);
                    cacheTsmInstance.Add(key, StorageSession.InitializeClientSession(loginClient, password, false));
                    temporalSession = cacheTsmInstance.Get(key);
                }

                return temporalSession;

            }
            finally
            {
                Monitor.Exit(mutexSession);
            
            }
            
        }

        /// <summary>
        /// Follows the same pattern as Restore: one attempt on the cached delete session, then one
        /// retry on a fresh session after dropping the cache entry.
        /// </summary>
        public static void DeleteFile(TivoliRequest readerResource)
        {
            TsmSession session;
            try
            {
                session = GetSessionFromClient(readerResource.UserName, readerResource.Password, TivoliRESTConstants.KEY_DELETE);
                DeleteFile(session, readerResource);

            }
            catch (Exception)
            {
                cacheTsmInstance.Remove(string.Format(TivoliRESTConstants.KEY_DELETE, readerResource.UserName, readerResource.Password));
                session = StorageSession.InitializeClientSession(readerResource.UserName, readerResource.Password, false);
                try
                {
                    DeleteFile(session, readerResource);

                }
                finally
                {
                    if (session != null)
                        session.Dispose();
                }
            }

        }

        /// <summary>
        /// Any exception from the cached attempt, including a missing type key, leads to a second
        /// try on a fresh, uncached session.
        /// </summary>
        public static bool FileExits(TivoliRequest fileExitsRequest)
        {
            bool result = false;
            TsmSession session;

            try
            {
                session = GetSessionFromClient(fileExitsRequest.UserName, fileExitsRequest.Password, TivoliRESTConstants.KEY_FILEEXTIS);
                result = FileExits(session, fileExitsRequest);
            }
            catch (Exception)
            {
                cacheTsmInstance.Remove(string.Format(TivoliRESTConstants.KEY_FILEEXTIS, fileExitsRequest.UserName, fileExitsRequest.Password));
                session = StorageSession.InitializeClientSession(fileExitsRequest.UserName, fileExitsRequest.Password, false);
                try
                {
                    result = FileExits(session, fileExitsRequest);

                }
                finally
                {
                    if (session != null)
                        session.Dispose();
                }
            }


            return result;
        }

        /// <summary>
        /// Uses the cached hold session without the remove-and-retry path, so an exception reaches
        /// the caller and the cache entry stays; the method returns true whenever nothing throws.
        /// </summary>
        public static bool HoldOrRelease(TivoliRequest readerResource, string eventTsm)
        {
            TsmSession session = GetSessionFromClient(readerResource.UserName, readerResource.Password, TivoliRESTConstants.KEY_HOLD);
            TSMSTPHoldAndRelease reader = new TSMSTPHoldAndRelease(session, readerResource.TivoliPath, eventTsm);
            reader.ExecuteOperation();
            reader.Finish();
            return true;
        }

        /// <summary>
        /// Opens a session outside the cache with the last argument true, turns the dictionary from
        /// Helpers.GetSessionInformation into JSON, closes the session and returns that JSON as
        /// Base64.
        /// </summary>
        public static string GetSessionInformation(TivoliRequest request)
        {
            TsmSession session = StorageSession.InitializeClientSession(request.UserName, request.Password, true);
            string sessionInformationJson = HelperFunctions.JsonSerializer<Dictionary<string, string>>(Helpers.GetSessionInformation(session));
            session.Close();
            return HelperFunctions.Base64Encode(sessionInformationJson);

        }


        /// <summary>
        /// Only the exact value "Backup" checks backup objects; any other value, including another
        /// letter case, checks archive objects. A missing typeBackup key makes the indexer throw,
        /// and the public wrapper then retries.
        /// </summary>
        private static bool FileExits(TsmSession session, TivoliRequest fileExitsRequest)
        {
            bool result = false;

            string typeRestore = fileExitsRequest.AdditionalValues[TivoliRESTConstants.TSM_BACKUP_TYPE];
            if (typeRestore == "Backup")
            {
                result = TsmHelper.FileObjectExists(session, fileExitsRequest.TivoliPath);
            }
            else
            {
                result = TsmHelper.ArchiveObjectExists(session, fileExitsRequest.TivoliPath);
            }

            return result;
        }

        /// <summary>
        /// Only ever returns true: a backup delete counts as success once Helpers.DeleteFile
        /// returns without throwing, and an archive delete that fails throws instead of returning
        /// false.
        /// </summary>
        private static bool DeleteFile(TsmSession session, TivoliRequest deleteRequest)
        {
            string backupType = deleteRequest.AdditionalValues[TivoliRESTConstants.TSM_DELETE_TYPE];
            bool success = false;
            // Any type containing "Backup" deletes a backup object; others delete the archive
            // objects, and a path with none is an error.
            if (backupType.Contains("Backup"))
            {
                Helpers.DeleteFile(session, deleteRequest.TivoliPath);
                success = true;
            }
            else
            {
                success = Helpers.DeleteArchiveFile(session, deleteRequest.TivoliPath);
                if (!success)
                    throw new STPException(string.Format(STPConstants.ERROR_ARCHIVE_INVALID_PATH, deleteRequest.TivoliPath));
            }

            return success;
        }

        /// <summary>
        /// Reads the object with the restore type taken from AdditionalValues, copies it into a
        /// MemoryStream and rewinds that stream to 0 so callers read from the start.
        /// </summary>
        private static Stream RestoreData(TsmSession session, TivoliRequest restoreRequest)
        {
            string restoreFileType = restoreRequest.AdditionalValues[TivoliRESTConstants.TSM_RESTORE_TYPE];
            TSMSTPReader reader = new TSMSTPReader(restoreRequest.TivoliPath, session, 65536, restoreFileType);
            Stream fileToReturn = new MemoryStream(reader.GetStream());

            reader.Finish();
            fileToReturn.Position = 0;

            return fileToReturn;
        }

        private static void BackupData(TsmSession session, TivoliRequest writerResource, Stream backupData)
        {
            string backupType = writerResource.AdditionalValues[TivoliRESTConstants.TSM_BACKUP_TYPE];
            // The Length value must be present and parse as a long; otherwise long.Parse throws
            // before any data is sent.
            long length = long.Parse(writerResource.AdditionalValues[TivoliRESTConstants.LENGTH_BACKUP_KEY]);
            FileWriterSTP fileWrite = new FileWriterSTP(65536, backupData, writerResource.TivoliPath, length);

            TSMSTPWriter writer = new TSMSTPWriter(fileWrite, session, false, backupType);
            writer.ExecuteOperation();
            writer.Finish();

        }

    }

    /// <summary>
    /// A message and error pair; the setters are private, so values are fixed at construction, and
    /// DataContract serialization still writes and reads both members.
    /// </summary>
    [DataContract]
    public class TivoliExceptionREST
    {
        public TivoliExceptionREST(String message, String error)
        {
            Message = message;
            Error = error;
        }

        [DataMember]
        public String Message
        {
            get; private set;
        }

        [DataMember]
        public String Error
        {
            get; private set;
        }



    }

}

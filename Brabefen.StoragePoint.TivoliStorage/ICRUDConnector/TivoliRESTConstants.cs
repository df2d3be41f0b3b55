/*
 * Holds the shared strings for the connector: log and error texts, operation descriptions with a
 * {0} slot, keys looked up in a request's AdditionalValues, and composite-format patterns for
 * session cache keys. TivoliConnector formats each cache pattern with the user name and password,
 * so every pattern needs both the {0} and {1} slots.
 */
namespace Brabefen.StoragePoint.TivoliStorage.ICRUDConnector
{
    public class TivoliRESTConstants
    {
        public static string RETRIEVE_LOG_EXCEPTION = "Retrieve File operation exception";
        public static string RETRIEVE_TIVOLI_REST_EXCEPTION = "Exception trying to retrieve  file:";

        public static string BACKUP_LOG_EXCEPTION = "Backup operation exception";
        public static string BACKUP_TIVOLI_REST_EXCEPTION = "Exception trying to back up file:";

        public static string DELETE_LOG_EXCEPTION = "Delete operation Exception";
        public static string DELETE_TIVOLI_REST_EXCEPTION = "Exception trying to delete file";

        public static string UPDATE_LOG_EXCEPTION = "UpdateFile Operation Exception";
        public static string UPDATE_TIVOLI_REST_EXCEPTION = "Exception try to update file:";

        public static string TEST_CONNECTION_LOG_EXCEPTION = "TEST Connection Operation Exception";
        public static string TEST_CONNECTION_TIVOLI_REST_EXCEPTION = "Exception trying to test connection to TSM server";

        public static string RETRIEVE_REST_OPERATION = "Executing the Retrieve File Operation to TSM server with the following infomation:{0}";
        public static string BACKUP_REST_OPERATION = "Executing the Backup Operation to TSM server with the following infomation:{0}";
        public static string UPDATE_REST_OPERATION = "Executing the Update Operation to TSM server with the following infomation:{0}";
        public static string DELETE_REST_OPERATION = "Executing the Delete Operation to TSM server with the following infomation:{0}";
        public static string GET_REST_OPERATION = "Executing the Get Operation to TSM server with the following infomation:{0}";
        public static string TEST_CONNECTION_REST_OPERATION = "Executing the Test Operation to TSM server with the following infomation:{0}";
        public static string FILE_EXITS_REST_OPERATION = "Executing the File Exists Operation to TSM server with the following infomation:{0}";
        /// <summary>
        /// Joins two values with a colon, so "a" and "b" become "a:b".
        /// </summary>
        public static string FORMAT_LOG_TIVOLI_REST_APP = "{0}:{1}";

        /// <summary>
        /// Keys into TivoliRequest.AdditionalValues; typeBackup also serves the existence check,
        /// where the exact value "Backup" selects backup objects and anything else selects
        /// archives.
        /// </summary>
        public static string TSM_BACKUP_TYPE = "typeBackup";
        public static string TSM_RESTORE_TYPE = "typeRestore";
        public static string TSM_EVENT_HOLD_OBJECT = "eventHoldObj";
        public static string TSM_EVENT_RELEASE_OBJECT = "eventReleaseObj";

        /// <summary>
        /// Its value must parse as a long, and BackupData passes it to the writer as the data
        /// length.
        /// </summary>
        public static string LENGTH_BACKUP_KEY = "Length";

        /// <summary>
        /// A value containing "Backup" deletes a backup object; any other value deletes archive
        /// objects.
        /// </summary>
        public static string TSM_DELETE_TYPE = "deleteType";

        public static string FILE_EXIT_LOG_EXCEPTION = "File exits operation Exception";

        public static string HOLD_LOG_EXCEPTION = "HOLD operation Exception";

        public static string RELEASE_LOG_EXCEPTION = "RELEASE operation Exception";

        public static string HOLD_REST_OPERATION = "Executing the Hold Operation to TSM server with the following infomation:{0}";

        public static string RELEASE_REST_OPERATION = "Executing the Release Operation to TSM server with the following infomation:{0}";

        /// <summary>
        /// Cache key patterns take the user name in {0} and the password in {1}, so user "u" with
        /// password "p" backs up under "u_p_Backup". A distinct suffix gives each operation its own
        /// cached session for the same credentials.
        /// </summary>
        public static string KEY_BACKUP = "{0}_{1}_Backup";

        public static string KEY_RESTORE = "{0}_{1}_Restore";

        public static string KEY_FILEEXTIS = "{0}_{1}_FileExits";

        public static string KEY_DELETE = "{0}_{1}_Delete";

        public static string KEY_HOLD = "{0}_{1}_Hold";


    }
}

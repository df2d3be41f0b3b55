/*
 * Carries out file-system-like operations on the TSM filespace for a TsmSession: listing,
 * existence checks, and creating and deleting directory and file objects. It also builds the
 * session option table and the filespace registration data. Each path goes through SplitFullPath,
 * which turns it into a high-level parent name and a low-level name, both starting with the
 * separator, before the QueryTsm or NativeUtilities call. Directory creation walks up to create
 * missing parents first, and recursive deletion walks down. TryToPerformTSMAction wraps such calls
 * with retries, resetting the session between attempts.
 */
namespace Melretro.IO.TSM
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    internal static class TsmHelper
    {
        /// <summary>
        /// Counts every try including the first, so an action runs at most four times with at most
        /// three session resets in between.
        /// </summary>
        private const int AttemptsLimit = 4;

        /// <summary>
        /// Common Options Creation
        /// </summary>
        /// <param name="tsmOptions"></param>
        /// <returns></returns>
        public static Hashtable CreateOptions(TsmStorageOptions tsmOptions)
        {
            //Create Options
            Hashtable options = new Hashtable();
            options[TSMOption.AsNodeName] = tsmOptions.ClientNode;
            options[TSMOption.ConfigFile] = TsmEnvironment.Instance.CurrentRegistryClientOptionsFilePath;

            // Admin credentials are added only when set, so the table lacks those keys rather than
            // holding null values.
            if (tsmOptions.TsmAdminUser != null)
            {
                options[TSMOption.TsmAdminUser] = tsmOptions.TsmAdminUser;
            }
            if (tsmOptions.TsmAdminPassword != null)
            {

                options[TSMOption.TsmAdminPassword] = tsmOptions.TsmAdminPassword;
            }

            return options;
        }

        public static List<TsmDirectoryInfo> GetDirectories(TsmSession tsmSession, string directoryPath)
        {
            var directories = new List<TsmDirectoryInfo>();

            // The high-level name is the directory itself and the low-level pattern is the
            // separator plus "*", so every object name under it matches; GetTsmMetadata includes
            // inactive versions.
            var response = QueryTsm.GetTsmMetadata(tsmSession.TsmSessionHandle, (byte)TsmObjectType.Directory, directoryPath, Path.DirectorySeparatorChar + "*");

            foreach (var dir in response)
            {
                directories.Add(new TsmDirectoryInfo(dir.objId, dir.objName.hl, dir.objName.ll));
            }

            return directories;
        }
        
        public static List<TsmFileInfo> GetFiles(TsmSession tsmSession, string directoryPath)
        {
            var files = new List<TsmFileInfo>();

            var response = QueryTsm.GetTsmMetadata(tsmSession.TsmSessionHandle, (byte)TsmObjectType.File, directoryPath, Path.DirectorySeparatorChar + "*");

            foreach (var file in response)
            {
                files.Add(new TsmFileInfo(file.objId, file.objName.hl, file.objName.ll));
            }

            return files;
        }

        public static bool DirectoryObjectExists(TsmSession tsmSession, string directoryPath)
        {
            string parentDirectory, directoryName;

            // For example, "\a\b" splits into parent "\a" and name "\b"; the directory counts as
            // present if any version, active or not, is found.
            SplitFullPath(directoryPath, out parentDirectory, out directoryName);

            var directories = QueryTsm.GetTsmMetadata(tsmSession.TsmSessionHandle, (byte)TsmObjectType.Directory, parentDirectory, directoryName);

            return directories.Count > 0;
        }

        public static bool FileObjectExists(TsmSession tsmSession, string fileFullPath)
        {
            string parentDirectory, fileName;

            SplitFullPath(fileFullPath, out parentDirectory, out fileName);

            var directories = QueryTsm.GetTsmMetadata(tsmSession.TsmSessionHandle, (byte)TsmObjectType.File, parentDirectory, fileName);

            return directories.Count > 0;
        }

        public static bool ArchiveObjectExists(TsmSession tsmSession, string fileFullPath)
        {
            return GetArchiveObjects(tsmSession, fileFullPath).Count > 0;
        }

        /// <summary>
        /// The archive objects stored under the path, oldest first.
        /// </summary>
        internal static List<QryRespArchiveData> GetArchiveObjects(TsmSession tsmSession, string fileFullPath)
        {
            string parentDirectory, fileName;

            SplitFullPath(fileFullPath, out parentDirectory, out fileName);

            return QueryTsm.GetArchiveMetadata(tsmSession.TsmSessionHandle, parentDirectory, fileName);
        }

        public static void CreateDirectoryObject(TsmSession tsmSession, string directoryPath)
        {
            string parentDirectory, directoryName;

            SplitFullPath(directoryPath, out parentDirectory, out directoryName);

            // Parents are created before the child. For "\a\b\c" with nothing stored, the calls
            // recurse down to "\a", whose parent is the root "\" where recursion stops. They then
            // create "\a", "\a\b" and "\a\b\c", each in its own transaction. A null parent skips
            // the check.
            if (parentDirectory != null)
            {
                if (!parentDirectory.Equals(Path.DirectorySeparatorChar.ToString())
                    && !DirectoryObjectExists(tsmSession, parentDirectory))
                {
                    CreateDirectoryObject(tsmSession, parentDirectory);
                }
            }
            try
            {
                NativeWrappers.BeginTransaction(tsmSession.TsmSessionHandle);

                var objName = NativeUtilities.CreateObjectName(tsmSession.TsmSessionHandle, parentDirectory, directoryName,
                    (byte)TsmObjectType.Directory);

                // The attributes get the path with a trailing separator and a size of zero, and
                // the send passes no buffer or data block, since a directory object carries no
                // data.
                var objAttr = NativeUtilities.CreateObjectAttributes(tsmSession.TsmConfigOptions,
                    directoryPath + Path.DirectorySeparatorChar, 0L, false);

                NativeWrappers.SendObject(tsmSession.TsmSessionHandle, SendType.Backup, IntPtr.Zero, ref objName, ref objAttr, IntPtr.Zero);
            }
            finally
            {
                // The nested finally makes EndTransaction run with a Commit vote even when
                // EndSendObject throws, so the transaction opened above is still ended.
                try
                {
                    NativeWrappers.EndSendObject(tsmSession.TsmSessionHandle);
                }
                finally
                {
                    NativeWrappers.EndTransaction(tsmSession.TsmSessionHandle, (byte)EndVote.Commit);
                }
            }
        }

        /// <summary>
        /// Matches case-insensitively by suffix, so a name "\Logs" from SplitFullPath matches a
        /// listed DirectoryName of "logs" or "\logs".
        /// </summary>
        static bool DirectoryExists(TsmSession tsmSession, string parentPath, string directoryName)
        {
            bool exists = false;
            var directories = GetDirectories(tsmSession, parentPath);
            foreach (var directory in directories)
            {
                if (directoryName.ToLower().EndsWith(directory.DirectoryName.ToLower()))
                {
                    exists = true;
                    break;
                }
            }

            return exists;
        }

        public static void DeleteDirectoryObject(TsmSession tsmSession, string directoryPath, bool recursiveDelete)
        {
            // Both start as null so the catch block can tell whether SplitFullPath finished before
            // the failure.
            string parentDirectory = null;
            string directory = null;

            try
            {
                SplitFullPath(directoryPath, out parentDirectory, out directory);

                // The directory object itself is deleted first; with recursiveDelete, the files
                // under it and then each subdirectory, recursively, are deleted afterwards.
                NativeUtilities.DeleteObject(tsmSession.TsmSessionHandle, parentDirectory, directory, (byte)TsmObjectType.Directory);
                if (recursiveDelete)
                {
                    var files = GetFiles(tsmSession, directoryPath);

                    foreach (var file in files)
                    {
                        DeleteFileObject(tsmSession, Path.Combine(file.Directory, file.Filename));
                    }

                    var directories = GetDirectories(tsmSession, directoryPath);

                    foreach (var dir in directories)
                    {
                        DeleteDirectoryObject(tsmSession, dir.Directory, true);
                    }

                }
            }
            catch (Exception ex)
            {
                // After a failure the parent is listed again: if the directory still appears, the
                // error is wrapped in a message naming it; otherwise the original exception is
                // rethrown.
                if (parentDirectory != null && directory != null)
                {
                    var exists = DirectoryExists(tsmSession, parentDirectory, directory);
                    if (exists)
                        throw new Exception(string.Format("The folder {0} located on the Tsm path {1} was not deleted by an internal error.", directory, parentDirectory), ex);
                }

                throw ex;
            }
        }

        public static void DeleteFileObject(TsmSession tsmSession, string fileFullPath)
        {
            string parentDirectory, fileName;

            SplitFullPath(fileFullPath, out parentDirectory, out fileName);

            NativeUtilities.DeleteObject(tsmSession.TsmSessionHandle, parentDirectory, fileName, (byte)TsmObjectType.File);
        }

        internal static RegFSData CreateFilespaceData()
        {
            // Capacity and occupancy are sent as zero, and the DOS attributes repeat the filespace
            // name with fsInfoLength set to its length in characters.
            var filespaceData = new RegFSData
            {
                stVersion = NativeMethods.RegisterFilespaceDataVersion,
                fsName = TSMConstants.FilespaceName,
                fsType = TSMConstants.FilespaceType,
                capacity = { hi = 0, lo = 0 },
                occupancy = { hi = 0, lo = 0 },
                fsAttr =
                {
                    dosFSAttr =
                    {
                        fsInfoLength = (ushort)TSMConstants.FilespaceName.Length,
                        fsInfo = TSMConstants.FilespaceName,
                        driveLetter = TSMConstants.FilespaceDriveLetter
                    }
                }
            };
            return filespaceData;
        }

        internal static void TryToPerformTSMAction(Action tsmAction, TsmSession session, bool useLockToPerformAction = true)
        {
            var attempts = 0;

            // Up to AttemptsLimit attempts; the sleep grows by 2 s each time, e.g. 2 s after the
            // first failure and 6 s after the third.
            while (attempts < AttemptsLimit)
            {
                attempts++;

                try
                {
                    // With the flag set, the action and the later reset both run under a lock on
                    // the session object, so other code locking the same session waits for them.
                    if (useLockToPerformAction)
                    {
                        lock (session)
                        {
                            tsmAction();
                        }
                    }
                    else
                    {
                        tsmAction();
                    }

                    LoggerIO.Instance.Verbose("TSM action executed successfully");
                    break;
                }
                catch (Exception ex)
                {
                    LoggerIO.Instance.Warn(ex.Message);
                    LoggerIO.Instance.Info(string.Format("Failed in attempt {0}, trying to reset session...", attempts));
                    // Only the last failure propagates; earlier ones are logged and followed by a
                    // sleep and a reset.
                    if (attempts == AttemptsLimit)
                    {
                        LoggerIO.Instance.Info("TSM action failed.");
                        throw ex;
                    }
                }

                //Now wait a while to give a little bit more time to TSM to stabilize from the previous operation, and then reset the session
                Thread.Sleep(Constants.TSMAttemptSleep * attempts);

                try
                {
                    if (useLockToPerformAction)
                    {
                        lock (session)
                        {
                            session.ResetSession();
                        }
                    }
                    else
                    {
                        session.ResetSession();
                    }
                }
                catch (TsmSessionException ex)
                {
                    // A failed reset of type TsmSessionException is only logged and the next
                    // attempt still runs; other exception types from ResetSession leave the
                    // method.
                    LoggerIO.Instance.Warn(string.Format("Unexpected error ocurred while restarting TSM session: {0}", ex.Message), ex);
                }
            }
        }

        static void SplitFullPath(string fullPath, out string parentDirectory, out string fileOrDirectoryName)
        {
            // A leading double separator is cut to one, so "\\a\b" becomes "\a\b"; the pattern is
            // a verbatim string meaning two backslashes.
            if (fullPath.StartsWith(@"\\"))
                fullPath = fullPath.Remove(0, 1);
            // Path.GetDirectoryName returns null for a root path, which is passed on as a null
            // parent; for "\a" it returns "\".
            parentDirectory = Path.GetDirectoryName(fullPath);
            if (parentDirectory != null)
            {
                // Directory separator to the beginning is aggregated to concatenate the parent and filename (adds a new separator)
                if (!parentDirectory.StartsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    parentDirectory = Path.DirectorySeparatorChar + parentDirectory;
                }
            }
            // For "a\b" the result is parent "\a" and name "\b"; a path ending in a separator has
            // an empty file name, which becomes a lone separator.
            fileOrDirectoryName = Path.GetFileName(fullPath);
            // This is made to aggregate the Tsm standard if the Filename is a Directory not a File
            if (!fileOrDirectoryName.StartsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fileOrDirectoryName = Path.DirectorySeparatorChar + fileOrDirectoryName;
            }
        }
    }
}

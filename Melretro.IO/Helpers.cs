/*
 * Static helpers shared by the IO code: they map this library's compression and encryption enums
 * onto the service's enums, list the names of subdirectories and files either on local disk or
 * through a StorageSession, copy a whole file to disk or TSM storage without the compression
 * pipeline, and query or delete TSM archive objects. The session-taking overloads just delegate to
 * the session, whose base versions call back into the path-based overloads here, so disk and TSM
 * callers use the same entry points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melretro.IO.File;
using Melretro.IO.TSM;

namespace Melretro.IO 
{
    public static class Helpers 
    {
        /// <summary>
        /// Values without a case throw NotSupportedException rather than falling back to a default.
        /// </summary>
        public static Melretro.SQLsafe.Shared.Service.Backup.CompressionLevel ConvertCompressionLevel(CompressionLevel compressionLevel)
        {
            switch (compressionLevel)
            {
                case CompressionLevel.NoCompression:
                    return Melretro.SQLsafe.Shared.Service.Backup.CompressionLevel.NoCompression;
                case CompressionLevel.NRV:
                    return Melretro.SQLsafe.Shared.Service.Backup.CompressionLevel.NRV;
                case CompressionLevel.SQLsafeInternal_8_2:
                // Both the current and the obsolete 8_2 values map to the same service value, so
                // the conversion cannot be reversed for these two.
                case CompressionLevel.SQLsafeInternal_8_2_Obsolete:
                    return Melretro.SQLsafe.Shared.Service.Backup.CompressionLevel.SQLsafeInternal_8_2;
                case CompressionLevel.SQLsafeInternal_8_12:
                    return Melretro.SQLsafe.Shared.Service.Backup.CompressionLevel.SQLsafeInternal_8_12;
                case CompressionLevel.SQLsafeInternal_13_3:
                    return Melretro.SQLsafe.Shared.Service.Backup.CompressionLevel.SQLsafeInternal_13_3;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Same pattern as ConvertCompressionLevel: one case per supported algorithm and
        /// NotSupportedException for anything else.
        /// </summary>
        public static Melretro.SQLsafe.Shared.Service.Backup.EncryptionType ConvertEncryptionType(EncryptionType encryptionType)
        {
            switch (encryptionType)
            {
                case EncryptionType.None:
                    return Melretro.SQLsafe.Shared.Service.Backup.EncryptionType.None;
                case EncryptionType.AES_128_CAPI:
                    return Melretro.SQLsafe.Shared.Service.Backup.EncryptionType.AES_128_CAPI;
                case EncryptionType.AES_256_CAPI:
                    return Melretro.SQLsafe.Shared.Service.Backup.EncryptionType.AES_256_CAPI;
                case EncryptionType.DES_56_CAPI:
                    return Melretro.SQLsafe.Shared.Service.Backup.EncryptionType.DES_56_CAPI;
                case EncryptionType.RC2_40_CAPI:
                    return Melretro.SQLsafe.Shared.Service.Backup.EncryptionType.RC2_40_CAPI;
                case EncryptionType.TripleDES_CAPI:
                    return Melretro.SQLsafe.Shared.Service.Backup.EncryptionType.TripleDES_CAPI;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns bare directory names, not full paths, in the order DirectoryInfo.GetDirectories
        /// gives them; a missing directory makes that call throw.
        /// </summary>
        public static List<string> GetSubdirectories(string directoryPath)
        {
            List<string> subdirectories = new List<string>();

            DirectoryInfo di = new DirectoryInfo(directoryPath);
            DirectoryInfo[] directoryInfoArray = di.GetDirectories();

            foreach (DirectoryInfo directoryInfo in directoryInfoArray)
                subdirectories.Add(directoryInfo.Name);

            return subdirectories;
        }

        public static List<string> GetSubdirectories(StorageSession storageSession, string directoryPath) {
            return storageSession.GetSubdirectories(directoryPath);
        }

        public static List<string> GetFilesInDirectory(string directoryPath)
        {
            List<string> filesInDirectoryList = new List<string>();

            DirectoryInfo di = new DirectoryInfo(directoryPath);
            FileInfo[] fileInfoArray = di.GetFiles();

            foreach (FileInfo fileInfo in fileInfoArray)
            {
                // A FileInfo reporting Exists as false is left out of the result rather than
                // causing an error.
                if (!(fileInfo.Exists))
                {
                    continue;
                }
                filesInDirectoryList.Add(fileInfo.Name);
            }

            return filesInDirectoryList;
        }

        public static List<string> GetFilesInDirectory(StorageSession storageSession, string directoryPath) {
            return storageSession.GetFilesInDirectory(directoryPath);
        }

        /// <summary>
        /// PERF 32325 Simple file copy with minimal memory usage for source files that are not compressed or encrypted.
        /// </summary>
        /// <param name="storageSession">The TSM session.</param>
        /// <param name="sourceFullPath">The source files path.</param>
        /// <param name="destinationFullPath">The destination path.</param>
        /// <param name="fileCopierBufferSize">Size of the file copier buffer.</param>
        /// <exception cref="System.NotSupportedException">Storage type not supported.</exception>
        public static void SimpleFileCopyBackup(StorageSession storageSession, string sourceFullPath, string destinationFullPath, int fileCopierBufferSize)
        {
            // Disk copies use FileInfo.CopyTo without overwrite, so an existing destination file
            // makes the copy throw.
            if (storageSession.StorageType == StorageDevice.Disk)
            {
                FileInfo sourceFileInfo = new FileInfo(sourceFullPath);
                sourceFileInfo.CopyTo(destinationFullPath);
            }
            else if (storageSession.StorageType == StorageDevice.TSM)
            {
                // FileShare.None makes the open fail if another handle already has the source
                // open, and blocks new opens until the copy ends.
                using (FileStream fileStream = new FileStream(sourceFullPath, FileMode.Open, FileAccess.Read, FileShare.None))
                using (TsmWriteStream writeStream = new TsmWriteStream((TsmSession)storageSession, destinationFullPath, 0, false))
                {
                    byte[] buffer = new byte[fileCopierBufferSize];
                    int bytesRead;
                    // The loop tests after writing, so the final pass writes zero bytes once Read
                    // reports the end; an empty source produces only that zero-length write.
                    do
                    {
                        // Read may return fewer bytes than the buffer holds before the end; each
                        // chunk is passed on with its actual count, so a short read only makes a
                        // smaller write.
                        bytesRead = fileStream.Read(buffer, 0, fileCopierBufferSize);
                        writeStream.Write(buffer, 0, bytesRead);

                    } while (bytesRead > 0);
                }
            }
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Delegates to the session, so how the copy is done depends on its type: the base
        /// StorageSession copies on local disk, and a derived session may override SimpleFileCopy.
        /// </summary>
        public static void SimpleFileCopyRestore(StorageSession storageSession, string sourceFullPath, string destinationFullPath, int fileCopierBufferSize)
        {
            storageSession.SimpleFileCopy(sourceFullPath, destinationFullPath, fileCopierBufferSize);
        }

        public static void DeleteFile(StorageSession storageSession, string fileFullPath)
        {
            storageSession.DeleteFile(fileFullPath);
        }

        /// <summary>
        /// The facts of the session's node and server.
        /// </summary>
        public static Dictionary<string, string> GetSessionInformation(TsmSession tsmSession)
        {
            TsmSessionHandle sessionHandle = tsmSession.TsmSessionHandle;
            TsmSessionInfo info = sessionHandle.Info;
            return new Dictionary<string, string>
            {
                { "ClientNode", sessionHandle.ClientNode },
                { "Owner", info.owner },
                { "NodeType", info.nodeType },
                { "ServerName", info.adsmServerName },
                { "ServerType", info.serverType },
                { "ServerHost", sessionHandle.TcpServerAddress },
                { "ServerPort", sessionHandle.TcpPort.ToString() },
                { "ServerVersion", string.Format("{0}.{1}.{2}.{3}", info.serverVer, info.serverRel, info.serverLev, info.serverSubLev) },
                { "DomainName", info.domainName },
                { "PolicySetName", info.policySetName },
                { "DefaultManagementClass", info.dfltMCName },
                { "ArchiveRetentionProtection", (info.archiveRetentionProtection != 0).ToString() }
            };
        }

        /// <summary>
        /// The id of the newest archive object stored under the path; zero when there is none.
        /// </summary>
        public static void GetArchiveObjectId(TsmSession tsmSession, string fileFullPath, out Struct64 objectId)
        {
            List<QryRespArchiveData> archives = TsmHelper.GetArchiveObjects(tsmSession, fileFullPath);
            // Takes the last entry of the list TsmHelper.GetArchiveObjects returns; with no
            // entries the out value is a default Struct64.
            objectId = archives.Count > 0 ? archives[archives.Count - 1].objId : new Struct64();
        }

        /// <summary>
        /// Deletes every archive object stored under the path, in one transaction; false when there is none.
        /// </summary>
        public static bool DeleteArchiveFile(TsmSession tsmSession, string fileFullPath)
        {
            List<QryRespArchiveData> archives = TsmHelper.GetArchiveObjects(tsmSession, fileFullPath);
            // Returning before BeginTransaction means no transaction is opened when there is
            // nothing to delete.
            if (archives.Count == 0)
                return false;

            NativeWrappers.BeginTransaction(tsmSession.TsmSessionHandle);
            try
            {
                foreach (QryRespArchiveData archive in archives)
                {
                    TsmDeleteInfo deleteInfo = new TsmDeleteInfo();
                    // Each delete names the object by the id from the query, with the structure
                    // version the native API expects.
                    deleteInfo.archiveInfo = new TsmDelArchive { stVersion = NativeMethods.DelArchiveVersion, objectId = archive.objId };
                    NativeWrappers.DeleteObject(tsmSession.TsmSessionHandle, TsmDeleteType.Archive, deleteInfo);
                }
            }
            finally
            {
                // As for backups, the transaction ends with a commit vote even when a delete throws.
                NativeWrappers.EndTransaction(tsmSession.TsmSessionHandle, NativeMethods.TsmVoteCommit);
            }
            // Reached only if every DeleteObject call returned; an exception from any of them
            // propagates after the transaction has been ended.
            return true;
        }
    }
}

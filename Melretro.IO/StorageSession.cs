/*
 * Gives callers one set of file and directory operations over a storage device; the base class
 * carries them out on the local file system through File.Helpers and Helpers, and nearly all of
 * the operations are virtual so a device-specific session can replace them.
 * InitializeStorageSession chooses the session from the options' device type: a base
 * StorageSession for Disk, and for TSM either a new TsmSession or the persistent one obtained from
 * TsmEnvironment. Close and Dispose do the same thing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melretro.IO.File;

namespace Melretro.IO
{
    /// <summary>
    /// Creates a session to a storage device.
    /// </summary>
    public class StorageSession : IDisposable {
        readonly StorageDevice storageType;

        public StorageDevice StorageType
        {
            get { return storageType; }
        }

        protected StorageSession(StorageDevice storageType)
        {
            this.storageType = storageType;
        }
        
        /// <summary>
        /// Uses FileInfo.CopyTo without overwrite, so an existing destination file makes it throw.
        /// </summary>
        public virtual void SimpleFileCopy(string sourceFullPath, string destinationFullPath, int fileCopierBufferSize) {
            FileInfo sourceFileInfo = new FileInfo(sourceFullPath);
            sourceFileInfo.CopyTo(destinationFullPath);
        }

        /// <summary>
        /// Returns names only, not full paths, as Helpers.GetSubdirectories does.
        /// </summary>
        public virtual List<string> GetSubdirectories(string directoryPath) {
            return Helpers.GetSubdirectories(directoryPath);
        }

        public virtual List<string> GetFilesInDirectory(string directoryPath) {
            return Helpers.GetFilesInDirectory(directoryPath);
        }

        public virtual bool DirectoryExists(IBackupSetInfo backupSetInfo) {
            return File.Helpers.DirectoryExists(backupSetInfo.BackupSetDirectory);
        }

        public virtual bool DirectoryExists(string directoryPath) {
            return File.Helpers.DirectoryExists(directoryPath);
        }

        public virtual bool FileExists(string fileFullPath) {
            return File.Helpers.FileExists(fileFullPath);
        }

        public virtual void DeleteDirectory(string directoryPath, bool recursiveDelete) {
            File.Helpers.DeleteDirectory(directoryPath, recursiveDelete);
        }

        public virtual void DeleteFile(string fileFullPath) {
            File.Helpers.DeleteFile(fileFullPath);
        }

        public virtual Stream ConstructReadStream(IBackupSetInfo backupSetInfo, string fileName) {
            // The handle comes from File.Helpers.CreateFileHandle and the stream only reads; if
            // fileName is rooted, Path.Combine returns it as is and the backup set directory is
            // ignored.
            return new FileStream(File.Helpers.CreateFileHandle(Path.Combine(backupSetInfo.BackupSetDirectory, fileName), true, false, false, false, false), FileAccess.Read);
        }

        public virtual Stream ConstructReadStream(string filefullPath) {
            return new FileStream(File.Helpers.CreateFileHandle(filefullPath, true, false, false, false, false), FileAccess.Read);
        }

        public virtual Stream ConstructWriteStream(string filefullPath, bool compressed) {
            return new FileStream(File.Helpers.CreateFileHandle(filefullPath, false, false, true, false, false), FileAccess.Write);
        }

        /// <summary>
        /// Not virtual: it reorders the arguments and calls the virtual overload with noBuffering
        /// false, so overriding that overload also changes this one.
        /// </summary>
        public Stream ConstructWriteStream(IBackupSetInfo backupSetInfo, string filenameFullPath, long fileLength, bool isCompressed)
        {
            return ConstructWriteStream(backupSetInfo, filenameFullPath, isCompressed, false, fileLength);
        }

        public virtual Stream ConstructWriteStream(IBackupSetInfo backupSetInfo, string fileName, bool isCompressed, bool noBuffering = false, long fileLength = 1000) {
            return new FileStream(File.Helpers.CreateFileHandle(Path.Combine(backupSetInfo.BackupSetDirectory, fileName), false, false, true, noBuffering, false), FileAccess.Write);
        }

        /// <summary>
        /// Checking first means an existing directory is not treated as an error.
        /// </summary>
        public virtual void CreateDirectory(string directoryPath)
        {
            if (!File.Helpers.DirectoryExists(directoryPath))
                File.Helpers.CreateDirectory(directoryPath);
        }

        private bool disposed;

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public virtual void Dispose()
        {
            // Dispose of the native resource.
            Dispose(true);

            // Suppress a call to an already run destructor.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The base class releases nothing; it only records disposal so a second call returns at
        /// once, whatever disposing says.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            disposed = true;
        }

        /// <summary>
        /// Runs Dispose(false) only if Dispose was never called, since Dispose suppresses
        /// finalization.
        /// </summary>
        ~StorageSession() {
            Dispose(false);
        }

        #region IDisposable Members
        /// <summary>
        /// Same as Dispose, including the GC.SuppressFinalize call.
        /// </summary>
        public void Close()
        {
            Dispose();
        }
        #endregion
        
        /// <summary>
        /// persistentTsmSession matters only for TSM; Disk always gets a new base StorageSession.
        /// </summary>
        public static StorageSession InitializeStorageSession(StorageOptions storageOptions, bool persistentTsmSession = false)
        {
            StorageDevice storageType = storageOptions.StorageType;
            switch (storageType)
            {
                case StorageDevice.Disk:
                {
                    return new StorageSession(StorageDevice.Disk);
                }
                case StorageDevice.TSM:
                    {
                        // The cast throws InvalidCastException if the options report TSM but are
                        // not TsmStorageOptions.
                        TSM.TsmStorageOptions tsmOptions = (TSM.TsmStorageOptions)storageOptions;
                        if (persistentTsmSession)
                        {
                            // The session comes from TsmEnvironment.Instance rather than being
                            // created here.
                            return TSM.TsmEnvironment.Instance.GetPersistentTsmSession(tsmOptions);
                        }
                        else
                        {
                            return new TSM.TsmSession(tsmOptions, false);
                        }
                    }
                default:
                {
                    // Amazon, Azure and every other device type not handled above throw
                    // NotSupportedException.
                    throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Opens a TSM session for a client of the service: the login is the node and the TSM user, with
        /// its password.
        /// </summary>
        public static TSM.TsmSession InitializeClientSession(string login, string password, bool persistentTsmSession)
        {
            // The same login serves as the options' constructor argument and as TsmAdminUser, and
            // the result of InitializeStorageSession is cast to TsmSession.
            TSM.TsmStorageOptions tsmOptions = new TSM.TsmStorageOptions(login);
            tsmOptions.TsmAdminUser = login;
            tsmOptions.TsmAdminPassword = password;
            return (TSM.TsmSession)InitializeStorageSession(tsmOptions, persistentTsmSession);
        }

    }
}

using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Melretro.IO.TSM
{
    /// <summary>
    /// A storage session on a TSM server: one native session, with the filespace registered, on which
    /// the file calls of StorageSession act on TSM objects.
    /// </summary>
    public sealed class TsmSession : StorageSession
    {
        /// <summary>
        /// Held for writing while the native session is reset or ended.
        /// </summary>
        public readonly ReaderWriterLockSlim _sessionLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public TsmSession(TsmStorageOptions tsmOptions, bool persistentSession)
            : base(StorageDevice.TSM)
        {
            TsmConfigOptions = TsmHelper.CreateOptions(tsmOptions);
            StartSession();
            LoggerIO.Instance.Info(string.Format("Started {0}TSM session #{1} for node {2}.", persistentSession ? "persistent " : "", TsmSessionHandle, tsmOptions.ClientNode));
        }

        public TsmSessionHandle TsmSessionHandle { get; private set; }

        /// <summary>
        /// The options the native session was started with; the streams keep the object id of a read here.
        /// </summary>
        public Hashtable TsmConfigOptions { get; private set; }

        public bool isDisposed { get; private set; }

        /// <summary>
        /// Set once a close was asked for, so the session is not handed out again.
        /// </summary>
        public bool CallDispose { get; private set; }

        /// <summary>
        /// Set by a read or write while it runs, so the session is not closed under it.
        /// </summary>
        public bool SessionInUse { get; set; }

        private void StartSession()
        {
            TsmSessionHandle = NativeUtilities.StartSession(TsmConfigOptions);
            RegFSData filespaceData = TsmHelper.CreateFilespaceData();
            NativeWrappers.RegisterFilespace(TsmSessionHandle, ref filespaceData);
        }

        /// <summary>
        /// Ends the native session and starts a new one with the same options.
        /// </summary>
        public void ResetSession()
        {
            _sessionLock.EnterWriteLock();
            try
            {
                NativeUtilities.EndSession(TsmSessionHandle);
                StartSession();
            }
            catch (TsmException ex)
            {
                throw new TsmSessionException("The TSM session could not be restarted.", ex);
            }
            finally
            {
                _sessionLock.ExitWriteLock();
            }
        }

        public override void SimpleFileCopy(string sourceFullPath, string destinationFullPath, int fileCopierBufferSize)
        {
            using (TsmReadStream readStream = new TsmReadStream(this, sourceFullPath))
            using (FileStream fileStream = new FileStream(destinationFullPath, FileMode.CreateNew, FileAccess.Write))
            {
                readStream.CopyTo(fileStream, fileCopierBufferSize);
            }
        }

        public override List<string> GetSubdirectories(string directoryPath)
        {
            return TsmHelper.GetDirectories(this, directoryPath).Select(directory => directory.DirectoryName).ToList();
        }

        public override List<string> GetFilesInDirectory(string directoryPath)
        {
            return TsmHelper.GetFiles(this, directoryPath).Select(file => file.Filename).ToList();
        }

        public override bool DirectoryExists(IBackupSetInfo backupSetInfo)
        {
            return TsmHelper.DirectoryObjectExists(this, backupSetInfo.BackupSetDirectory);
        }

        public override bool DirectoryExists(string directoryPath)
        {
            return TsmHelper.DirectoryObjectExists(this, directoryPath);
        }

        public override bool FileExists(string fileFullPath)
        {
            return TsmHelper.FileObjectExists(this, fileFullPath);
        }

        public override void DeleteDirectory(string directoryPath, bool recursiveDelete)
        {
            TsmHelper.DeleteDirectoryObject(this, directoryPath, recursiveDelete);
        }

        public override void DeleteFile(string fileFullPath)
        {
            TsmHelper.DeleteFileObject(this, fileFullPath);
        }

        public override Stream ConstructReadStream(IBackupSetInfo backupSetInfo, string fileName)
        {
            return new TsmReadStream(this, backupSetInfo.BackupSetDirectory, fileName);
        }

        public override Stream ConstructReadStream(string filefullPath)
        {
            return new TsmReadStream(this, filefullPath);
        }

        public override Stream ConstructWriteStream(string filefullPath, bool compressed)
        {
            return new TsmWriteStream(this, filefullPath, 0, compressed);
        }

        public override Stream ConstructWriteStream(IBackupSetInfo backupSetInfo, string fileName, bool isCompressed, bool noBuffering = false, long fileLength = 1000)
        {
            return new TsmWriteStream(this, backupSetInfo.BackupSetDirectory, fileName, fileLength, isCompressed);
        }

        public override void CreateDirectory(string directoryPath)
        {
            if (!TsmHelper.DirectoryObjectExists(this, directoryPath))
                TsmHelper.CreateDirectoryObject(this, directoryPath);
        }

        /// <summary>
        /// Ends the native session once; a second close does nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            CallDispose = true;
            if (disposing)
            {
                _sessionLock.EnterWriteLock();
                try
                {
                    if (!isDisposed && TsmSessionHandle != null)
                        NativeUtilities.EndSession(TsmSessionHandle);
                }
                finally
                {
                    isDisposed = true;
                    _sessionLock.ExitWriteLock();
                }
            }
            base.Dispose(disposing);
        }
    }
}

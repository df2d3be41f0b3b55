/*
 * Sets up a file reader and a file writer on the copy engine's shared queues, buffer pool and
 * thread monitor, and starts the background threads as soon as it is constructed. It overrides the
 * base class's before and after hooks. Before a copy, it raises any failure already recorded by a
 * background thread and then checks the paths. After a copy, it can block until the writer signals
 * that the destination file is closed. Path and state errors come out as MelretroIOException, and
 * a timed-out wait comes out as IOException.
 */
using System;
using System.IO;
using System.Threading;

namespace Melretro.IO.File
{
    /// <summary>
    /// Supports copying of local files with optional compression.
    /// </summary>
    public sealed class FileCopier : CopyEngineBase
    {
        #region Constructors

        /// <summary>
        /// Forwards to the full constructor with EncryptionType.None and a null key, so this
        /// overload never encrypts.
        /// </summary>
        public FileCopier(Melretro.IO.Compression.CompressorMode compressorMode, CompressionLevel compressionLevel, int numCompressorThreads, bool noBuffering,
            int fileCopierBufferSize, bool waitForDestinationFileClose)
            : this(compressorMode, compressionLevel, numCompressorThreads, EncryptionType.None, null, noBuffering, fileCopierBufferSize, waitForDestinationFileClose)
        {
        }

        public FileCopier(Melretro.IO.Compression.CompressorMode compressorMode, CompressionLevel compressionLevel, int numCompressorThreads, EncryptionType encryptionType, string encryptionKey, bool noBuffering,
            int fileCopierBufferSize, bool waitForDestinationFileClose)
            : base(compressorMode, compressionLevel, numCompressorThreads, encryptionType, encryptionKey, fileCopierBufferSize, waitForDestinationFileClose)
        {
            // Reader and writer share the same BufferPool and ThreadMonitor. The reader takes
            // FileReaderQueue and the writer takes FileWriterQueue.
            Reader = new FileReader(FileReaderQueue, BufferPool, compressorMode, ThreadMonitor);
            Writer = new FileWriter(FileWriterQueue, BufferPool, noBuffering, compressorMode, ThreadMonitor);

            // Called last, once both Reader and Writer have been assigned.
            StartBackgroundThreads();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// The failure check comes before validation, so an exception left by an earlier copy's
        /// thread is thrown before the new paths are looked at.
        /// </summary>
        protected override void BeforeFileCopy(string sourceDirectory, string sourceFilename, string destinationDirectory, string destinationFilename)
        {
            CheckForBackgroundThreadExceptions();//check for thread failures before we start!

            VerifySourceAndDestination(sourceDirectory, sourceFilename, destinationDirectory, destinationFilename);
        }

        protected override void AfterFileCopy(Guid fileCopyGuid, string destinationDirectory, string destinationFilename)
        {
            //in the case of a copy of zero-length file, we never hit the writer thread, so we need to check for exceptions now.
            if (fileCopyGuid == Guid.Empty) 
            {
                CheckForBackgroundThreadExceptions();//check for thread failures before we return to caller!
            }
            
            // When enabled, this blocks for at most DestinationFileCloseWaitSeconds on the
            // writer's closed-file signal, and it runs for zero-length copies as well.
            if (WaitForDestinationFileClose)
            {
                if (ThreadMonitor.WriterFileIsClosed.WaitOne(TimeSpan.FromSeconds(DestinationFileCloseWaitSeconds)))
                {
                    // Reset after a successful wait so that this file's signal is not left set for
                    // the next copy's wait.
                    ThreadMonitor.WriterFileIsClosed.Reset();
                    
                    CheckForBackgroundThreadExceptions();//check for thread failures before we return to caller!
                }
                else
                {
                    // On timeout no background-failure check is made, so this IOException is what
                    // the caller sees.
                    throw new IOException(string.Format("Timeout waiting for file {0} to be written", Path.Combine(destinationDirectory, destinationFilename)));
                }
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Checks run in order and the first failure throws. The identity check uses ordinal,
        /// case-sensitive Equals, so "C:\Data" with "a.bak" and "c:\data" with "a.bak" count as
        /// different paths.
        /// </summary>
        private static void VerifySourceAndDestination(string sourceDirectory, string sourceFilename, string destinationDirectory, string destinationFilename)
        {
            if (string.IsNullOrEmpty(sourceDirectory))
            {
                throw new MelretroIOException("Source directory cannot be empty!");
            }
            if (string.IsNullOrEmpty(sourceFilename))
            {
                throw new MelretroIOException("Source filename cannot be empty!");
            }
            if (string.IsNullOrEmpty(destinationDirectory))
            {
                throw new MelretroIOException("Destination directory cannot be empty!");
            }
            if (string.IsNullOrEmpty(destinationFilename))
            {
                throw new MelretroIOException("Destination filename cannot be empty!");
            }
            if ((sourceDirectory.Equals(destinationDirectory)) && (sourceFilename.Equals(destinationFilename)))
            {
                throw new MelretroIOException("Source and destination are identical; cannot copy file!");
            }
            if (!Helpers.DirectoryExists(sourceDirectory))
            {
                throw new MelretroIOException(string.Format("The source directory {0} does not exist", sourceDirectory));
            }
            string sourceFilenameFullPath = Path.Combine(sourceDirectory, sourceFilename);
            // A failed FileExists only logs a warning and retries with FilesystemEntryExists. It
            // throws only when both report the file as missing, and the message includes the full
            // path's length.
            if (!Helpers.FileExists(sourceFilenameFullPath))
            {
                LoggerIO.Instance.Warn("Using Helpers.FilesystemEntryExists(sourceFilenameFullPath)");
                if (!Helpers.FilesystemEntryExists(sourceFilenameFullPath))
                    throw new MelretroIOException(string.Format("The file {0} does not exist in the source directory {1}; path lenght: {2}\n", sourceFilename, sourceDirectory, sourceFilenameFullPath.Length));
            }
            // Only the destination directory has to exist; whether the destination file already
            // exists is not checked here.
            if (!Helpers.DirectoryExists(destinationDirectory))
            {
                throw new MelretroIOException(string.Format("The destination directory {0} does not exist", destinationDirectory));
            }
        }
        #endregion
    }
}

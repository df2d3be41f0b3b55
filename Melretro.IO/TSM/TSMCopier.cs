using System;

namespace Melretro.IO.TSM
{
    using Melretro.IO.Compression;
    using File;

    /// <summary>TSM copy engine class.</summary>
    public sealed class TsmCopier : CopyEngineBase
    {
        /// <summary>Initializes a new instance of the <see cref="TsmCopier"/> class.</summary>
        /// <param name="tsmSession">The TSM session.</param>
        /// <param name="compressorMode">The compressor mode.</param>
        /// <param name="compressionLevel">The compression level.</param>
        /// <param name="numCompressorThreads">The num compressor threads.</param>
        /// <param name="noBuffering">if set to <c>true</c> [no buffering].</param>
        /// <param name="fileCopierBufferSize">Size of the file copier buffer.</param>
        public TsmCopier(TsmSession tsmSession, CompressorMode compressorMode, CompressionLevel compressionLevel, int numCompressorThreads, bool noBuffering, int fileCopierBufferSize)
            : this(tsmSession, compressorMode, compressionLevel, numCompressorThreads, EncryptionType.None, null, noBuffering, fileCopierBufferSize)
        { }

        /// <summary>Initializes a new instance of the <see cref="TsmCopier"/> class.</summary>
        /// <param name="tsmSession">The TSM session.</param>
        /// <param name="compressorMode">The compressor mode.</param>
        /// <param name="compressionLevel">The compression level.</param>
        /// <param name="numCompressorThreads">The num compressor threads.</param>
        /// <param name="encryptionType">Type of the encryption.</param>
        /// <param name="encryptionKey">The encryption key.</param>
        /// <param name="noBuffering">if set to <c>true</c> [no buffering].</param>
        /// <param name="fileCopierBufferSize">Size of the file copier buffer.</param>
        public TsmCopier(TsmSession tsmSession, CompressorMode compressorMode, CompressionLevel compressionLevel, int numCompressorThreads, EncryptionType encryptionType, string encryptionKey, bool noBuffering, int fileCopierBufferSize) : 
            base(compressorMode, compressionLevel, numCompressorThreads, encryptionType, encryptionKey, fileCopierBufferSize, true)
        {
            if (compressorMode == CompressorMode.Compress) //If this is a backup operation...
            {
                Reader = new FileReader(FileReaderQueue, BufferPool, compressorMode, ThreadMonitor);
                Writer = new TsmWriter(FileWriterQueue, BufferPool, compressorMode, ThreadMonitor, tsmSession);
            }
            else if (compressorMode == CompressorMode.Decompress) //We are restoring data...
            {
                Reader = new TsmReader(FileReaderQueue, BufferPool, compressorMode, ThreadMonitor, tsmSession);
                Writer = new FileWriter(FileWriterQueue, BufferPool, noBuffering, compressorMode, ThreadMonitor);
            }
            else
                throw new NotSupportedException();

            StartBackgroundThreads();
        }

        /// <summary>Called before the file is processed.</summary>
        /// <param name="sourceDirectory">The source directory.</param>
        /// <param name="sourceFilename">The source filename.</param>
        /// <param name="destinationDirectory">The destination directory.</param>
        /// <param name="destinationFilename">The destination filename.</param>
        protected override void BeforeFileCopy(string sourceDirectory, string sourceFilename, string destinationDirectory, string destinationFilename)
        {
            CheckForBackgroundThreadExceptions();
        }

        /// <summary>Called after the file has been processed.</summary>
        /// <param name="fileCopyGuid">The file copy GUID.</param>
        /// <param name="destinationDirectory">The destination directory.</param>
        /// <param name="destinationFilename">The destination filename.</param>
        protected override void AfterFileCopy(Guid fileCopyGuid, string destinationDirectory, string destinationFilename)
        {
            if (fileCopyGuid == Guid.Empty) //If Guid.Empty was returned, there was a problem copying the file...
            {
                CheckForBackgroundThreadExceptions();
            }

            if (WaitForDestinationFileClose) //Wait for the Writer to close the destination file.
            {
                // wait 30 seconds for the destination file to be closed
                // if the event was signaled, reset it for the writer and check for exceptions
                if (ThreadMonitor.WriterFileIsClosed.WaitOne(TimeSpan.FromSeconds(DestinationFileCloseWaitSeconds)))
                {
                    ThreadMonitor.WriterFileIsClosed.Reset();
                    CheckForBackgroundThreadExceptions();
                }
            }
        }
    }
}

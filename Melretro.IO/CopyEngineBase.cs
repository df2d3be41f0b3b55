using System;
using System.Threading;
using Melretro.IO.Compression;

namespace Melretro.IO {
    /// <summary>
    /// Manages the overall copy of a logical file or backup file(s).
    /// </summary>
    public abstract class CopyEngineBase : IDisposable {
        private const int fileReaderQueueLength = 4;
        private const int fileWriterQueueLength = 4;
        /// <summary>
        /// The pool holds at most nine buffers, each of maxSizeBufferWrapper bytes.
        /// </summary>
        private const int bufferPoolMaxSize = 9;
        /// <summary>
        /// Polling interval, in milliseconds, for waiting on worker threads to start or stop.
        /// </summary>
        private const int waitForBackgroundThreadMillis = 10;

        /// <summary>
        /// Gets the deallocation thread monitoring object.
        /// </summary>
        /// <value>
        /// The deallocation thread monitoring object.
        /// </value>
        public ThreadMonitor ThreadMonitor => threadMonitor;

        private readonly FileReaderQueue fileReaderQueue;
        private readonly FileWriterQueue fileWriterQueue;
        private readonly BufferPool bufferPool;

        /// <summary>
        /// Gets or sets the reader object for reading files.
        /// </summary>
        /// <value>
        /// The reader object for reading files.
        /// </value>
        internal ReaderBase Reader { get; set; }

        private readonly Compressor[] compressors;
        private readonly CompressorMode compressorMode;
        private readonly int numCompressorThreads;

        /// <summary>
        /// Gets or sets the writer object for write files.
        /// </summary>
        /// <value>
        /// The writer object for write files.
        /// </value>
        internal WriterBase Writer { get; set; }

        private readonly ThreadMonitor threadMonitor;
        private readonly bool waitForDestinationFileClose;

        internal const int DestinationFileCloseWaitSeconds = 30;

        internal FileReaderQueue FileReaderQueue => fileReaderQueue;
        internal FileWriterQueue FileWriterQueue => fileWriterQueue;
        internal BufferPool BufferPool => bufferPool;

        public bool WaitForDestinationFileClose => waitForDestinationFileClose;

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyEngineBase" /> class.
        /// </summary>
        /// <param name="compressorMode">The compressor mode.</param>
        /// <param name="compressionLevel">The compression level.</param>
        /// <param name="numCompressorThreads">The number of compressor threads.</param>
        /// <param name="encryptionType">Type of the encryption.</param>
        /// <param name="encryptionKey">The encryption key.</param>
        /// <param name="fileCopierBufferSize">Size of the file copier buffer.</param>
        /// <param name="waitForDestinationFileClose">if set to <c>true</c> [wait for destination file close].</param>
        protected CopyEngineBase(CompressorMode compressorMode,
            CompressionLevel compressionLevel,
            int numCompressorThreads,
            EncryptionType encryptionType,
            string encryptionKey,
            int fileCopierBufferSize,
            bool waitForDestinationFileClose)
        {
            this.waitForDestinationFileClose = waitForDestinationFileClose;

            // Writers read their write-cache size from this monitor's buffer size.
            threadMonitor = new ThreadMonitor(fileCopierBufferSize);

            fileReaderQueue = new FileReaderQueue(fileReaderQueueLength);
            fileWriterQueue = new FileWriterQueue(fileWriterQueueLength);

            // + 41 for the max size of FileMetadata when serialized.
            int maxSizeBufferWrapper = 41 + fileCopierBufferSize + Compressor.CalculateCompressionExpansionSize(fileCopierBufferSize, compressionLevel);

            bufferPool = new BufferPool(bufferPoolMaxSize, maxSizeBufferWrapper);

            this.compressorMode = compressorMode;

            // Decompression always runs on a single compressor thread, whatever count was
            // requested.
            if (compressorMode == CompressorMode.Decompress)
                this.numCompressorThreads = 1;
            else
                this.numCompressorThreads = numCompressorThreads;

            // The array length is the effective thread count. A count of zero starts no compressor
            // threads, and a negative count makes the allocation throw OverflowException.
            compressors = new Compressor[this.numCompressorThreads];
            for (int i = 0; i < this.numCompressorThreads; i++) 
            {
                compressors[i] = new Compressor(FileReaderQueue, FileWriterQueue, BufferPool, compressorMode, encryptionType, encryptionKey, ThreadMonitor);
                // The level is applied only when compressing.
                if (compressorMode == CompressorMode.Compress)
                    compressors[i].CompressionLevel = compressionLevel;
            }
        }
        
        /// <summary>
        /// BeforeFileCopy runs before Reader.Read, and AfterFileCopy runs only if Read returns. An
        /// exception from Read skips AfterFileCopy.
        /// </summary>
        protected abstract void BeforeFileCopy(string sourceDirectory, string sourceFilename, string destinationDirectory, string destinationFilename);
        protected abstract void AfterFileCopy(Guid fileCopyGuid, string destinationDirectory, string destinationFilename);

        /// <summary>
        /// Copies the file.
        /// </summary>
        /// <param name="fileHeader">File header of the file to copy.</param>
        /// <param name="destinationDirectory">The destination directory.</param>
        /// <param name="destinationFilename">The destination filename.</param>
        /// <returns>The filegroup set id.</returns>
        public Guid CopyFile(FileHeader fileHeader, string destinationDirectory, string destinationFilename)
        {
            // Reader is a settable property and must be assigned before any copy call.
            BeforeFileCopy(fileHeader.SourceDirectory, fileHeader.SourceFilename, destinationDirectory, destinationFilename);

            Guid fileCopyGuid = Reader.Read(fileHeader, destinationDirectory, destinationFilename);

            AfterFileCopy(fileCopyGuid, destinationDirectory, destinationFilename);

            return fileCopyGuid;
        }

        /// <summary>
        /// Copies the file.
        /// </summary>
        /// <param name="sourceDirectory">The source directory.</param>
        /// <param name="sourceFilename">The source filename.</param>
        /// <param name="destinationDirectory">The destination directory.</param>
        /// <param name="destinationFilename">The destination filename.</param>
        /// <returns>The filegroup set id.</returns>
        public Guid CopyFile(string sourceDirectory, string sourceFilename, string destinationDirectory, string destinationFilename)
        {
            BeforeFileCopy(sourceDirectory, sourceFilename, destinationDirectory, destinationFilename);

            Guid fileCopyGuid = Reader.Read(sourceDirectory, sourceFilename, destinationDirectory, destinationFilename, null);

            AfterFileCopy(fileCopyGuid, destinationDirectory, destinationFilename);

            return fileCopyGuid;
        }

        /// <summary>
        /// Copies a range of bytes from a file.
        /// </summary>
        /// <param name="fileHeader">File header of the file to copy.</param>
        /// <param name="destinationDirectory">The destination directory.</param>
        /// <param name="destinationFilename">The destination filename.</param>
        /// <param name="fileRanges">File ranges that will be copied in the following format: offset:length,offset:length,offset:length</param>
        /// <returns>The filegroup set id.</returns>
        public Guid CopyPartialFile(FileHeader fileHeader, string destinationDirectory, string destinationFilename, string fileRanges)
        {
            BeforeFileCopy(fileHeader.SourceDirectory, fileHeader.SourceFilename, destinationDirectory, destinationFilename);

            Guid fileCopyGuid = Reader.Read(fileHeader, destinationDirectory, destinationFilename, fileRanges);

            AfterFileCopy(fileCopyGuid, destinationDirectory, destinationFilename);

            return fileCopyGuid;
        }

        public Guid CopyPartialFile(string sourceDirectory, string sourceFilename, string destinationDirectory, string destinationFilename)
        {
            BeforeFileCopy(sourceDirectory, sourceFilename, destinationDirectory, destinationFilename);

            Guid fileCopyGuid = Reader.Read(sourceDirectory, sourceFilename, destinationDirectory, destinationFilename, null);

            AfterFileCopy(fileCopyGuid, destinationDirectory, destinationFilename);

            return fileCopyGuid;
        }

        /// <summary>
        /// Starts every compressor first, then the writer, so Writer must be set beforehand. Each
        /// wait has no time limit and returns only once that thread reports Stopped as false.
        /// </summary>
        protected void StartBackgroundThreads()
        {
            for (int i = 0; i < numCompressorThreads; i++)
            {
                Thread t;
                if (compressorMode == CompressorMode.Compress)
                    t = new Thread(compressors[i].Compress);
                else
                    t = new Thread(compressors[i].Decompress);

                t.IsBackground = true;
                t.Name = "Compressor thread " + i;
                t.Start();

                // Sleep until thread is confirmed to have started.
                while (compressors[i].Stopped)
                    Thread.Sleep(TimeSpan.FromMilliseconds(waitForBackgroundThreadMillis));
            }

            Thread fileWriter = new Thread(Writer.Write);
            fileWriter.IsBackground = true;
            fileWriter.Name = "File writer";
            fileWriter.Start();

            // Sleep until thread is confirmed to have started.
            while (Writer.Stopped)
                Thread.Sleep(TimeSpan.FromMilliseconds(waitForBackgroundThreadMillis));
        }

        /// <summary>
        /// Order matters: the reader queue is marked as having no more producer input, then
        /// compressors stop, then the writer. Threads already stopped are skipped.
        /// </summary>
        private void StopBackgroundThreads()
        {
            // Write thread will shut itself down after End of File has been reached on copy.
            fileReaderQueue.ProducerThreadStopped = true;

            for (int i = 0; i < numCompressorThreads; i++) 
            {
                if (compressors[i].Stopped) continue;
                
                compressors[i].Stop();

                // Sleep until thread is confirmed to have stopped.
                while (!compressors[i].Stopped)
                    Thread.Sleep(TimeSpan.FromMilliseconds(waitForBackgroundThreadMillis));
            }

            if (!Writer.Stopped)
            {
                Writer.Stop();

                // Sleep until thread is confirmed to have stopped.
                while (!Writer.Stopped)
                    Thread.Sleep(TimeSpan.FromMilliseconds(waitForBackgroundThreadMillis));
            }

            // Background exceptions surface on the calling thread here, only after every worker
            // has stopped.
            CheckForBackgroundThreadExceptions();
        }

        /// <summary>
        /// Notifies the copy thread to stop.
        /// </summary>
        public void Stop()
        {
            StopBackgroundThreads();
        }

        private void ResetQueues()
        {
            bufferPool.Reset();
            fileReaderQueue.Reset();
            fileWriterQueue.Reset();
            threadMonitor.Reset();
        }

        protected void CheckForBackgroundThreadExceptions()
        {
            if (threadMonitor.ExceptionThrown)
                threadMonitor.ProcessExceptions();
        }

        /// <summary>
        /// May be called after a cancelled backup to reset CopyEngine and all worker threads so that the CopyEngine instance can be reused again.
        /// </summary>
        public void Reset()
        {
            // When the monitor reports the copier is not resettable, Reset returns without
            // stopping, clearing or restarting anything.
            if (!threadMonitor.FileCopierResettable)
                return;

            // Workers are stopped before the pool, queues and monitor are reset, so none of them
            // uses these while they are cleared, and are restarted afterwards.
            StopBackgroundThreads();
            ResetQueues();
            StartBackgroundThreads();
        }

        private bool disposed;

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose of the native resource.
            Dispose(true);

            // Suppress a call to an already run destructor.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // The finalizer path releases nothing and only marks the instance disposed. If Stop
            // rethrows a background exception, compressors and the monitor are not disposed and
            // disposed stays false.
            if (disposing)
            {
                Stop();
                
                foreach (Compressor compressor in compressors)
                    if (compressor != null) compressor.Dispose();

                if (threadMonitor != null) threadMonitor.Dispose();
            }

            disposed = true;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="CopyEngineBase" /> class.
        /// </summary>
        ~CopyEngineBase()
        {
            Dispose(false);
        }
    }
}

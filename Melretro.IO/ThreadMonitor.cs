namespace Melretro.IO
{
    using Compression;
    using File;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Thread Monitor class
    /// </summary>
    public sealed class ThreadMonitor : IDisposable
    {
        #region Fields

        #region Private

        /// <summary>
        /// The exception queue lock
        /// </summary>
        private readonly object exceptionQueueLock = new object();
        /// <summary>
        /// The file copy stats dictionary lock
        /// </summary>
        private readonly object fileCopyStatsDictionaryLock = new object();

        /// <summary>
        /// The writer file is closed
        /// </summary>
        private readonly ManualResetEvent writerFileIsClosed = new ManualResetEvent(false);

        /// <summary>
        /// The exception queue
        /// </summary>
        private readonly Queue<Exception> exceptionQueue = new Queue<Exception>();
        /// <summary>
        /// The file copy stats dictionary
        /// </summary>
        private readonly Dictionary<Guid, FileCopyStats> fileCopyStatsDictionary = new Dictionary<Guid, FileCopyStats>();

        /// <summary>
        /// The file copier buffer size
        /// </summary>
        private readonly int fileCopierBufferSize;
        /// <summary>
        /// The compressor
        /// </summary>
        private Melretro.IO.Compression.Compressor compressor;
        /// <summary>
        /// The file writer
        /// </summary>
        private WriterBase fileWriter;
        /// <summary>
        /// The exception thrown
        /// </summary>
        private bool exceptionThrown = false;
        /// <summary>
        /// The total bytes read
        /// </summary>
        private long totalBytesRead = 0;
        /// <summary>
        /// The total bytes written
        /// </summary>
        private long totalBytesWritten = 0;
        /// <summary>
        /// The file copier resettable
        /// </summary>
        private bool fileCopierResettable = false;

        /// <summary>
        /// The disposed
        /// </summary>
        private bool disposed;

        #endregion

        #endregion

        #region Properties

        #region Internal

        /// <summary>
        /// Gets the writer file is closed.
        /// </summary>
        /// <value>
        /// The writer file is closed.
        /// </value>
        internal ManualResetEvent WriterFileIsClosed
        {
            get { return writerFileIsClosed; }
        }
        /// <summary>
        /// Gets the size of the file copier buffer.
        /// </summary>
        /// <value>
        /// The size of the file copier buffer.
        /// </value>
        internal int FileCopierBufferSize
        {
            get { return fileCopierBufferSize; }
        }
        /// <summary>
        /// Gets or sets the compressor.
        /// </summary>
        /// <value>
        /// The compressor.
        /// </value>
        internal Compressor Compressor
        {
            get { return compressor; }
            set { this.compressor = value; }
        }
        /// <summary>
        /// Gets or sets the file writer.
        /// </summary>
        /// <value>
        /// The file writer.
        /// </value>
        internal WriterBase FileWriter
        {
            get { return fileWriter; }
            set { this.fileWriter = value; }
        }
        /// <summary>
        /// Gets the exception queue.
        /// </summary>
        /// <value>
        /// The exception queue.
        /// </value>
        internal Queue<Exception> ExceptionQueue
        {
            get { lock (exceptionQueueLock) { return exceptionQueue; } }
        }
        /// <summary>
        /// Gets a value indicating whether [exception thrown].
        /// </summary>
        /// <value>
        /// <c>true</c> if [exception thrown]; otherwise, <c>false</c>.
        /// </value>
        internal bool ExceptionThrown
        {
            get { return exceptionThrown; }
        }
        /// <summary>
        /// Gets or sets the total bytes read.
        /// </summary>
        /// <value>
        /// The total bytes read.
        /// </value>
        public long TotalBytesRead
        {
            get { return totalBytesRead; }
            internal set
            {
                totalBytesRead = value;
                if (ProgressUpdated != null)
                    ProgressUpdated(this, null);
            }
        }
        /// <summary>
        /// Gets or sets the total bytes written.
        /// </summary>
        /// <value>
        /// The total bytes written.
        /// </value>
        public long TotalBytesWritten
        {
            get { return totalBytesWritten; }
            internal set
            {
                totalBytesWritten = value;
                if (ProgressUpdated != null)
                    ProgressUpdated(this, null);
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [file copier resettable].
        /// </summary>
        /// <value>
        /// <c>true</c> if [file copier resettable]; otherwise, <c>false</c>.
        /// </value>
        internal bool FileCopierResettable
        {
            get { return fileCopierResettable; }
            set { fileCopierResettable = value; }
        }

        #endregion

        #endregion

        #region EventHandlers
        /// <summary>ProgressUpdated event handler.</summary>
        public event EventHandler ProgressUpdated;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes an instance of Thread Monitor class
        /// </summary>
        /// <param name="fileCopierBufferSize">Buffer size to be used during file copy</param>
        internal ThreadMonitor(int fileCopierBufferSize)
        {
            this.fileCopierBufferSize = fileCopierBufferSize;
        }
        #endregion

        /// <summary>
        /// Resets exctption queue
        /// </summary>
        internal void Reset()
        {
            lock (exceptionQueueLock)
            {
                if (exceptionQueue.Count > 0)
                    ProcessExceptions();

                exceptionQueue.Clear();
                exceptionThrown = false;
            }
            writerFileIsClosed.Reset();
            fileCopierResettable = false;
        }

        #region Private Methods

        /// <summary>
        /// Adds an exception to the queue.
        /// </summary>
        /// <param name="e">The e.</param>
        internal void AddException(Exception e)
        {
            lock (this.exceptionQueueLock)
            {
                this.exceptionQueue.Enqueue(e);
                this.exceptionThrown = true;
            }
        }
        /// <summary>
        /// Throws previously-thrown background thread exceptions on the main thread.
        /// </summary>
        internal void ProcessExceptions()
        {
            lock (this.exceptionQueueLock)
            {
                if (this.exceptionThrown == false)
                    throw new IOException("Processing exception queue, but there was not an exception thrown!");

                if (this.exceptionQueue.Count == 0) return;

                Exception innerException = null;
                
                int i = 0;
                while (this.exceptionQueue.Count > 0)
                {
                    Exception e = this.exceptionQueue.Dequeue();

                    if (i == 0) innerException = e;

                    i++;
                }

                if (innerException == null)
                    throw new IOException("Processing exception queue, but there are no exceptions to process!");


                if (innerException is EncryptionKeyException)
                    throw innerException;

                throw new IOException(innerException.Message, innerException);
            }
        }
        /// <summary>
        /// Adds the file copy stats.
        /// </summary>
        /// <param name="fileCopyStats">The file copy stats.</param>
        internal void AddFileCopyStats(FileCopyStats fileCopyStats)
        {
            lock (this.fileCopyStatsDictionaryLock)
            {
                this.fileCopyStatsDictionary.Add(fileCopyStats.FileCopyGuid, fileCopyStats);
            }
        }
        /// <summary>
        /// Gets the file copy stats.
        /// </summary>
        /// <param name="fileCopyGuid">The file copy GUID.</param>
        /// <returns></returns>
        public FileCopyStats GetFileCopyStats(Guid fileCopyGuid)
        {
            lock (this.fileCopyStatsDictionaryLock)
            {
                return this.fileCopyStatsDictionary[fileCopyGuid];
            }
        }
        #endregion

        #region Implementation of IDisposable
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && writerFileIsClosed != null)
                    writerFileIsClosed.Close();

                disposed = true;
            }
        }

        ~ThreadMonitor()
        {
            this.Dispose(false);
        }
        #endregion
    }
}

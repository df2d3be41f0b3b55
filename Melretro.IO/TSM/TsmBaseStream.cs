namespace Melretro.IO.TSM
{
    using System;
    using System.IO;

    /// <summary>
    /// Base class to control most frequent operations & exceptions on TsmSession Streams such as GetStream and PutStream
    /// </summary>
    public abstract class TsmBaseStream : Stream
    {
        #region Properties

        /// <summary>
        /// The session is shared with the derived stream, which does the actual reads and writes
        /// against it.
        /// </summary>
        private readonly TsmSession tsmSession;
        /// <summary>
        /// <see cref="TsmSession"/>
        /// </summary>
        protected TsmSession TsmSession
        {
            get { return tsmSession; }
        }

        private bool disposed;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tsmSession">tsmSession <see cref="TsmSession"/></param>
        protected TsmBaseStream(TsmSession tsmSession)
        {
            this.tsmSession = tsmSession;
        }

        /// <summary>
        /// Unsupported method
        /// </summary>
        /// <exception cref="NotSupportedException"/>
        public override void Flush()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unsupported method
        /// </summary>
        /// <exception cref="NotSupportedException"/>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unsupported method
        /// </summary>
        /// <exception cref="NotSupportedException"/>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        #region Unsupported Properties

        /// <summary>
        /// Specify if the stream supports read operations
        /// </summary>
        /// <exception cref="NotSupportedException"/>
        public override bool CanRead
        {
            // Even the capability flags throw, so code that probes CanRead or CanSeek before using
            // the stream will fail instead of getting false.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Specify if the stream supports seeking
        /// </summary>
        /// <exception cref="NotSupportedException"/>
        public override bool CanSeek
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Specify if the stream supports write operations
        /// </summary>
        /// <exception cref="NotSupportedException"/>
        public override bool CanWrite
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Access to the length of the stream
        /// </summary>
        /// <exception cref="NotSupportedException"/>
        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Current position in the stream
        /// </summary>
        /// <exception cref="NotSupportedException"/>
        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        #endregion

        /// <summary>
        /// Releases the unmanaged resources used by the Stream and optionally releases the managed resources.
        /// </summary>
        /// <remarks>
        /// This method can be overridden by inherited classes to add custom functionality. Before calling 
        /// <see cref="TsmBaseStream.Dispose(bool)"/>, inherited classes can call the implementation and set disposed to true.
        /// </remarks>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The flag only records disposal; the base stream gets its Dispose in the finally
                // block even if a derived override throws first.
                if (!disposed)
                {
                    disposed = true;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

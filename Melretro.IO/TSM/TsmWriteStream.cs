using System;
using System.IO; 
using Melretro.SQLsafe.Shared;

namespace Melretro.IO.TSM
{
    /// <summary>
    /// TsmBaseStream implementations that represent streams within TSM archives 
    /// </summary>
    public sealed class TsmWriteStream : TsmBaseStream
    {
        #region Constructors

        public TsmWriteStream(TsmSession tsmSession, string destinationFileFullPath, long fileLengthEstimate, bool isCompressed)
            : this(tsmSession, Path.GetDirectoryName(destinationFileFullPath), Path.GetFileName(destinationFileFullPath), fileLengthEstimate, isCompressed)
        {
        }

        /// <summary>
        /// Writes a backup object, or an archive object, under the path.
        /// </summary>
        public TsmWriteStream(TsmSession tsmSession, string destinationFileFullPath, long fileLengthEstimate, bool isCompressed, SendType sendType)
            : this(tsmSession, Path.GetDirectoryName(destinationFileFullPath), Path.GetFileName(destinationFileFullPath), fileLengthEstimate, isCompressed, sendType)
        {
        }

        public TsmWriteStream(TsmSession tsmSession, string destinationDirectory, string destinationFilename, long fileLengthEstimate, bool isCompressed)
            : this(tsmSession, destinationDirectory, destinationFilename, fileLengthEstimate, isCompressed, SendType.Backup)
        {
        }

        /// <summary>
        /// The transaction has to begin before SendObject. Dispose ends the object and then
        /// commits.
        /// </summary>
        private TsmWriteStream(TsmSession tsmSession, string destinationDirectory, string destinationFilename, long fileLengthEstimate, bool isCompressed, SendType sendType)
            : base(tsmSession)
        {
            NativeWrappers.BeginTransaction(tsmSession.TsmSessionHandle);
            try
            {
                ObjectName objectName = NativeUtilities.CreateObjectName(tsmSession.TsmSessionHandle, destinationDirectory, destinationFilename, (byte)TsmObjectType.File);
                ObjectAttributes objectAttributes = NativeUtilities.CreateObjectAttributes(tsmSession.TsmConfigOptions, Path.Combine(destinationDirectory, destinationFilename), fileLengthEstimate, isCompressed);

                // Opens the object; later Write calls stream into it until Dispose.
                NativeWrappers.SendObject(tsmSession.TsmSessionHandle, sendType, IntPtr.Zero, ref objectName, ref objectAttributes, IntPtr.Zero);
            }
            catch
            {
                // No instance reaches the caller to end the transaction, so it is aborted here; the
                // abort's own result is not checked, so the original error is the one thrown.
                ushort reason = 0;
                NativeMethods.TsmEndTxn(tsmSession.TsmSessionHandle, (byte)EndVote.Abort, ref reason);
                throw;
            }
        }

        #endregion

        #region Public Methods and Properties

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the buffer from index 0 and ignores offset. count is sent as both the raw and the
        /// compressed length.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Pinned only for the length of the synchronous SendData call.
            using (PinnedMemorySegment pin = new PinnedMemorySegment(buffer))
            {
                DataBlk dataBlock = new DataBlk();
                dataBlock.stVersion = NativeMethods.DataBlockVersion;
                dataBlock.bufferLen = (uint)count;
                dataBlock.bufferPtr = ((MemorySegment)pin).Ptr;
                dataBlock.numBytes = (uint)count;
                dataBlock.numBytesCompressed = (uint)count;

                NativeWrappers.SendData(TsmSession.TsmSessionHandle, ref dataBlock);
                bytesWritten += count;
            }
        }

        public override bool CanSeek
        {
            get
            {
                //Note: we do not actually SUPPORT seeking.  But we cannot return FALSE or else SQL will attempt to
                //do its own seeking, so we return this as TRUE.
                return true;
            }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { return bytesWritten; }
        }

        /// <summary>
        /// Empty: every Write has already been sent.
        /// </summary>
        public override void Flush()
        {
        }

        public override long Position
        {
            get { return bytesWritten; }
        }

        #endregion

        protected override void Dispose (bool disposing)
        {
            try
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        // dispose managed resources
                        try
                        {
                            try
                            {
                                // EndTransaction with Commit runs even if EndSendObject fails.
                                // Either error is logged and thrown, so the object is not taken
                                // as written.
                                NativeWrappers.EndSendObject(TsmSession.TsmSessionHandle);
                            }
                            finally
                            {
                                NativeWrappers.EndTransaction(TsmSession.TsmSessionHandle, TsmOperation.Commit);
                            }
                        }
                        catch (Exception closeException)
                        {
                            Console.WriteLine("Could not close TsmWriteStream because of: " + closeException.Message);
                            throw;
                        }
                    }

                    disposed = true;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #region Private Data Members

        private long bytesWritten; //only for writes!

        private bool disposed = false;

        #endregion
    }
}

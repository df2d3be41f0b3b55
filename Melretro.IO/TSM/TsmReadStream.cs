/*
 * Streams a stored object out of TSM. The constructor resolves the object ID, opens a get for that
 * one object and reads the first block into a pooled 1 MB pinned buffer. Read serves data from
 * that buffer and refills it through GetData when a request needs more than the buffer has left. A
 * block shorter than the buffer marks the end of the data. Dispose ends the object read and the
 * get, then returns the buffer to its pool.
 */
using System;
using System.IO;
using Melretro.SQLsafe.Shared;
using Melretro.IO.TSM;

namespace Melretro.IO.TSM
{
    /// <summary>
    /// TsmBaseStream implementations that represent streams within TSM archives 
    /// </summary>
    public sealed class TsmReadStream : TsmBaseStream
    {
	    #region Constructors

        /// <summary>
        /// Splits the full path into a directory and a file name, and reads the backup object.
        /// </summary>
        public TsmReadStream(TsmSession tsmSession, string sourceFileFullPath)
            : this(tsmSession, Path.GetDirectoryName(sourceFileFullPath), Path.GetFileName(sourceFileFullPath))
        {
        }

        /// <summary>
        /// Reads the backup object, or the newest archive object, stored under the path.
        /// </summary>
        public TsmReadStream(TsmSession tsmSession, string sourceFileFullPath, Melretro.IO.TSM.GetType getType)
            : this(tsmSession, Path.GetDirectoryName(sourceFileFullPath), Path.GetFileName(sourceFileFullPath), getType)
        {
        }

        /// <summary>
        /// Defaults to GetType.Backup.
        /// </summary>
        public TsmReadStream(TsmSession tsmSession, string sourceDirectory, string sourceFilename)
            : this(tsmSession, sourceDirectory, sourceFilename, Melretro.IO.TSM.GetType.Backup)
        {
        }

        private TsmReadStream(TsmSession tsmSession, string sourceDirectory, string sourceFilename, Melretro.IO.TSM.GetType getType)
            : base(tsmSession)
        {
            // Looks up the stored object by directory and file name.
            Struct64 objectId;
            if (getType == Melretro.IO.TSM.GetType.Archive)
                Helpers.GetArchiveObjectId(tsmSession, Path.Combine(sourceDirectory, sourceFilename), out objectId);
            else
                objectId = QueryTsm.GetObjectID(tsmSession.TsmSessionHandle, sourceDirectory, sourceFilename, (byte)TsmObjectType.File);
            // Joins the two 32-bit halves into one 64-bit ID. For example, hi = 1 and lo = 5 gives
            // 4,294,967,301.
            ulong objectIdUint64 = objectId.hi;
            objectIdUint64 <<= 32;
            objectIdUint64 |= objectId.lo;
            tsmSession.TsmConfigOptions[TSMOption.Id] = objectIdUint64; //needed for Partial Compressed File -reads-

            #region BeginGetData Options and Call
            // Builds a get list that holds exactly one object ID.
            GetList getList = new GetList();
            Struct64[] objIdList = new Struct64[1];
            PartialObjData[] partialDataArray = new PartialObjData[1];
            objIdList[0].hi = objectId.hi;
            objIdList[0].lo = objectId.lo;
            var objIdListChunk = System.Runtime.InteropServices.GCHandle.Alloc(objIdList,
                                                   System.Runtime.InteropServices.GCHandleType.Pinned);
            // The nested try/finally blocks unpin both arrays even if the second pin or
            // BeginGetData throws. The pins last only for the BeginGetData call.
            try
            {
                var partialDataArrayChunk = System.Runtime.InteropServices.GCHandle.Alloc(partialDataArray,
                                                       System.Runtime.InteropServices.GCHandleType.Pinned);
                try
                {
                    getList.stVersion = NativeMethods.GetListVersion;
                    getList.numObjId  = 1;
                    getList.objId     = objIdListChunk.AddrOfPinnedObject();
                    getList.partialObjData = IntPtr.Zero;
                    // Starts a get transaction for this one object; it stays open until
                    // Dispose calls EndGetData.
                    NativeWrappers.BeginGetData(tsmSession.TsmSessionHandle, 1, getType, ref getList); //must manually free the handle
                }
                finally
                {
                    partialDataArrayChunk.Free(); //free partialDataArray
                }
            }
            finally
            {
                objIdListChunk.Free(); //free objIdList
            }
            #endregion
            #region GetObject Options and Call
            // This one DataBlk is reused for the first GetObject and for every later GetData.
            tsmReadDataBlock = new DataBlk();
            #endregion

            // A pinned 1 MB buffer from the default pool. Dispose returns it through the
            // MemorySegment cast.
            tsmReadBuffer = ManagedBufferPool.Default.GetPinnedBuffer(TSM_READ_BUFFER_SIZE);
            bool firstBlockRead = false;
            try
            {
                tsmReadDataBlock.stVersion = NativeMethods.DataBlockVersion;
                tsmReadDataBlock.bufferLen = TSM_READ_BUFFER_SIZE;
                tsmReadDataBlock.bufferPtr = ((MemorySegment)tsmReadBuffer).Ptr;

                // Only the first block comes through GetObject; every later block comes through
                // GetData in ReadNextTsmBlock.
                NativeWrappers.GetObject(tsmSession.TsmSessionHandle, ref objectId, ref tsmReadDataBlock);

                tsmReadBufferPosition = 0;
                // numBytes can be smaller than the buffer, so the readable length comes from the
                // block and not from the buffer size.
                tsmReadBufferLength = (int)tsmReadDataBlock.numBytes;
                tsmReadBufferBytesRemaining = tsmReadBufferLength - tsmReadBufferPosition;
                firstBlockRead = true;
            }
            catch (TsmObjectNotFoundException originalException)
            {
                // An object-not-found error becomes a TsmGetObjectException carrying the
                // TSMMessage data when the Id option is null. Otherwise the original exception is
                // rethrown unchanged.
                if (tsmSession.TsmConfigOptions[TSMOption.Id] == null)
                {
                    throw new TsmGetObjectException(originalException.Data["TSMMessage"] as string);
                }
                throw;
            }
            finally
            {
                // No instance reaches the caller when the first fetch fails, so the get is ended
                // and the buffer returned here.
                if (!firstBlockRead)
                    Dispose();
            }
        }

        #endregion

        #region Public Methods and Properties

        /// <summary>
        /// Write is not supported by this type.
        /// </summary>
        /// <param name="buffer">ignored</param>
        /// <param name="offset">ignored</param>
        /// <param name="count">ignored</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns at most one refill's worth beyond what is buffered. For example, with 100 bytes
        /// left and a request for 300, it copies 100, fetches the next block and copies up to 200
        /// more. After the end is reached with an empty buffer, it returns 0.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int length)
        {
            int bytesRead = 0;

            if (length > tsmReadBufferBytesRemaining)
            {
                if (tsmReadBufferBytesRemaining > 0)
                {
                    // Wraps the whole pooled array and seeks to the current position, so the copy
                    // starts at the first unread byte.
                    using (MemoryStream memoryStream = new MemoryStream(tsmReadBuffer.Buffer))
                    {
                        memoryStream.Seek(tsmReadBufferPosition, SeekOrigin.Begin);

                        int localBytesCopied = memoryStream.Read(buffer, offset, tsmReadBufferBytesRemaining);
                        bytesRead += localBytesCopied;
                        offset += localBytesCopied;
                        length -= localBytesCopied;
                        tsmReadBufferPosition += localBytesCopied;
                        tsmReadBufferBytesRemaining -= localBytesCopied;
                    }
                }

                // Refills only once per call and never after a short block, so a read can return
                // fewer bytes than asked for before the data ends.
                if (!endOfTsmFileData)
                {
                    ReadNextTsmBlock();
                }
            }

            using (MemoryStream tsmReadBufferStream = new MemoryStream(tsmReadBuffer.Buffer))
            {
                tsmReadBufferStream.Seek(tsmReadBufferPosition, SeekOrigin.Begin);

                // Clamps the request to what is left, so the second copy never reads past the
                // valid part of the block.
                if (tsmReadBufferBytesRemaining < length)
                {
                    length = tsmReadBufferBytesRemaining;
                }

                int localBytesCopied = tsmReadBufferStream.Read(buffer, offset, length);
                bytesRead += localBytesCopied;
                tsmReadBufferPosition += localBytesCopied;
                tsmReadBufferBytesRemaining -= localBytesCopied;
            }
            return bytesRead;
        }

        public override bool CanSeek
        {
            get
            {
                return true;
            }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// Reports the bytes left in the current buffer, not the stored object's size.
        /// </summary>
        public override long Length
        {
            get { return tsmReadBufferBytesRemaining; }
        }

        #endregion

        /// <summary>
        /// Precondition: the buffer must be fully consumed, otherwise this throws. The DataBlk's
        /// pointer is set again before each GetData.
        /// </summary>
        private void ReadNextTsmBlock()
        {
            if (tsmReadBufferBytesRemaining > 0)
            {
                throw new MelretroIOException("BUG: TSM read buffer was not emptied before reading more data!");
            }

            tsmReadDataBlock.bufferPtr = ((MemorySegment)tsmReadBuffer).Ptr;
            NativeWrappers.GetData(TsmSession.TsmSessionHandle, ref tsmReadDataBlock);

            tsmReadBufferPosition = 0;
            tsmReadBufferLength = (int)tsmReadDataBlock.numBytes;
            tsmReadBufferBytesRemaining = tsmReadBufferLength - tsmReadBufferPosition;

            // Any block shorter than 1 MB ends the stream. A final block of exactly 1 MB leaves
            // the flag unset, so the next refill calls GetData again.
            if (tsmReadBufferLength < TSM_READ_BUFFER_SIZE)
            {
                endOfTsmFileData = true;
            }
        }

	    /// <summary>
	    /// The disposed flag keeps EndGetObject and EndGetData to a single run. The outer finally
	    /// always calls the base Dispose.
	    /// </summary>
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
                            // EndGetObject comes before EndGetData, the reverse of the begin
                            // order. Any failure is only logged so that disposing never throws;
                            // the buffer is returned either way.
                            NativeWrappers.EndGetObject(TsmSession.TsmSessionHandle);
                            NativeWrappers.EndGetData(TsmSession.TsmSessionHandle);
                        }
                        catch (Exception closeException)
                        {
                            Console.WriteLine("Could not close TsmReadStream because of: " + closeException.Message);
                        }
                        finally
                        {
                            ((MemorySegment)tsmReadBuffer).Dispose();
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

        private PinnedMemorySegment tsmReadBuffer;
        /// <summary>
        /// These three fields keep remaining = length - position. Each copy advances position and
        /// reduces remaining by the same count.
        /// </summary>
        private int tsmReadBufferPosition;
        private int tsmReadBufferLength;
        private int tsmReadBufferBytesRemaining;
        /// <summary>
        /// 1,048,576 bytes, used both as the pinned buffer size and as the bufferLen for every
        /// block request.
        /// </summary>
        private const int TSM_READ_BUFFER_SIZE = 1 * 1024 * 1024; //ie. 1MB
        private bool endOfTsmFileData = false;
        private DataBlk tsmReadDataBlock;

        private bool disposed = false;

        #endregion
    }
}

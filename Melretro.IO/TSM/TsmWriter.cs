/*
 * Runs as a consumer loop that drains FileWriterQueue and stages each buffer's bytes in a
 * fixed-size write cache, sending full cache blocks to a TsmWriteStream. That stream is opened on
 * the first buffer of each file. When a buffer marked end-of-file arrives, the leftover cache is
 * sent, the per-file byte count recorded, the stream closed and WriterFileIsClosed signalled. Each
 * buffer is processed while holding locks on both the buffer and the shared session, then returned
 * to BufferPool. On shutdown, a stream that is still open means an unfinished file, so its TSM
 * object is deleted and an error is recorded.
 */
using System;
using System.IO;

namespace Melretro.IO.TSM
{
    /// <summary>
    /// Represents functionality for writing output file
    /// </summary>
    internal sealed class TsmWriter : WriterBase
    {
        /// <summary>
        /// Is the file that is being currently written
        /// </summary>
        private string destinationFilenameFullPath;

        /// <summary>
        /// Null between files; non-null means a TSM object is open and receiving data.
        /// </summary>
        private TsmWriteStream tsmWriteStream;
        private readonly TsmSession tsmSession;

        /// <summary>
        /// Initializes a new instance of the <see cref="TsmWriter" /> class.
        /// </summary>
        /// <param name="fileWriterQueue">The file writer queue.</param>
        /// <param name="bufferPool">The buffer pool.</param>
        /// <param name="compressorMode">The compressor mode.</param>
        /// <param name="threadMonitor">The thread monitor - for injecting dependency.</param>
        /// <param name="tsmSession">The session for the tsm.</param>
        internal TsmWriter(FileWriterQueue fileWriterQueue, BufferPool bufferPool, Compression.CompressorMode compressorMode,
           ThreadMonitor threadMonitor, TsmSession tsmSession)
            : base(fileWriterQueue, bufferPool, compressorMode,threadMonitor)
        {
            this.tsmSession = tsmSession;
        }

        /// <summary>
        /// Writes output file
        /// </summary>
        internal override void Write()
        {
            try
            {
                // The MemoryStream is writable and publicly visible, so GetBuffer later hands the
                // backing array straight to TSM.
                WriteCache = new byte[WriteCacheSize];
                WriteCacheStream = new MemoryStream(WriteCache, 0, WriteCacheSize, true, true);
                SetRunning();
                while (true)
                {
                    // All three conditions must hold before the loop exits, so buffers still
                    // queued after a stop request are written first.
                    if (Stopping && FileWriterQueue.ProducerThreadStopped && FileWriterQueue.Count == 0)
                    {
                        break;
                    }
                    try
                    {
                        var bufferWrapper = FileWriterQueue.Dequeue();
                        if (bufferWrapper == null)
                        {
                            // Leaving here with a stream still open sends the finally block down
                            // its unfinished-file path.
                            break;
                        }
              

                        // Locks are taken buffer first, then session; other code that takes both
                        // should keep the same order.
                        lock (bufferWrapper)
                        lock(tsmSession)
                        {
                            if (bufferWrapper.FileMetadata == null)
                            {
                                throw new MelretroIOException("File metadata is not set!");
                            }

                            if (tsmWriteStream == null) //No file is being currently written
                            {
                                // Saved so the finally block can delete this object if the file
                                // never reaches end-of-file.
                                destinationFilenameFullPath = bufferWrapper.FileMetadata.DestinationFilenameFullPath;
                                LoggerIO.Instance.Verbose($"TsmWriteStream(tsmSession,{bufferWrapper.FileMetadata.DestinationDirectory}, {bufferWrapper.FileMetadata.DestinationFilename}, {bufferWrapper.FileMetadata.FileHeader.OriginalFileLength}, {(byte) ThreadMonitor.Compressor.CompressionLevel != 0})");
                                TsmHelper.TryToPerformTSMAction(() => {  tsmWriteStream = new TsmWriteStream(tsmSession,
                                    bufferWrapper.FileMetadata.DestinationDirectory,
                                    bufferWrapper.FileMetadata.DestinationFilename,
                                    bufferWrapper.FileMetadata.FileHeader.OriginalFileLength,
                                    (byte)ThreadMonitor.Compressor.CompressionLevel != 0);}, tsmSession,false);
                                if (CompressorMode == Compression.CompressorMode.Stream)
                                {
                                    // In Stream mode the header goes out before any data of the
                                    // buffer is cached.
                                    WriteFileHeader(bufferWrapper.FileMetadata.FileHeader);
                                }

                            }

                            WriteToTsm(bufferWrapper);
                            // Returned to the pool only after its bytes have been copied into the
                            // cache or sent.
                            BufferPool.Enqueue(bufferWrapper);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is recorded, not rethrown, and the loop stops.
                        ThreadMonitor.AddException(ex);
                        break;
                    }
                }
            }
            finally
            {
                WriteCacheStream.Close();
                try
                {
                    // WriteToTsm nulls the stream at end-of-file, so non-null here means the file
                    // was cut short.
                    if (tsmWriteStream != null)
                    {
                        //Close the TSM write stream
                        tsmWriteStream.Close();
                        tsmWriteStream = null;

                        //Delete the file object from TSM as the write was not successful
                        try
                        {
                            TsmHelper.DeleteFileObject(tsmSession, destinationFilenameFullPath);
                        }
                        catch
                        {
                            // Replaces the delete failure with an IOException, which the outer
                            // catch records.
                            throw new IOException($"File object {destinationFilenameFullPath} was still open " +
                                                  "when TSM writer was shutting down. However, this file object " +
                                                  "could not be deleted from TSM, and is invalid.");
                        }
                        // Raises an error when the loop ended cleanly but left a file unfinished,
                        // so the run is not reported as successful.
                        if (!ThreadMonitor.ExceptionThrown) //Run this check only if there was no exception thrown
                        {
                            //This means that the file was not complete, but the Filewriter did not throw any exception
                            //because the consumer queue wasn't empty (for e.g. BufferPool was empty)
                            throw new IOException($"There was no exception thrown during the file copying, but the file {destinationFilenameFullPath} " +
                                                  "was not closed.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    ThreadMonitor.AddException(ex);
                }
                finally
                {
                    // Set on every path so that threads waiting on it are released.
                    ThreadMonitor.WriterFileIsClosed.Set();
                    FileWriterQueue.ConsumerThreadStopped = true;
                    BufferPool.ProducerThreadStopped = true;
                    SetStopped();
                }
            }
        }

        /// <summary>
        /// Writes buffer to tsm.
        /// </summary>
        /// <param name="bufferWrapper">The buffer wrapper.</param>
        private void WriteToTsm(BufferWrapper bufferWrapper)
        {
            // The comparison is strict, so a buffer that would exactly fill the cache takes the
            // loop below. For example, with a size of 100, position 60 and length 40, the loop
            // writes 40 bytes, sends 100 and stops.
            if (WriteCacheStream.Position + bufferWrapper.Length < WriteCacheSize)
            {
                WriteCacheStream.Write(bufferWrapper.Buffer, 0, bufferWrapper.Length);
            }
            else
            {
                int index = 0;
                int firstWriteLength;
                int secondWriteLength;

                while (true)
                {
                    // firstWriteLength is the room left in the cache; secondWriteLength is what
                    // remains of the buffer beyond that room.
                    firstWriteLength = WriteCacheSize - (int)WriteCacheStream.Position;
                    secondWriteLength = (bufferWrapper.Length - index) - firstWriteLength;

                    WriteCacheStream.Write(bufferWrapper.Buffer, index, firstWriteLength);
                    tsmWriteStream.Write(WriteCacheStream.GetBuffer(), 0, WriteCacheSize);
                    ThreadMonitor.TotalBytesWritten += WriteCacheSize;

                    WriteCacheStream.Seek(0, SeekOrigin.Begin);

                    // Example with size 100, position 30 and length 250: write 70 and send; 180
                    // remain, so index becomes 70. Next pass: write 100 and send; 80 remain, which
                    // are cached at 730, leaving position 80.
                    if (secondWriteLength > 0)
                    {
                        // A remainder exactly equal to WriteCacheSize leaves the cache full; the
                        // next call, or the end-of-file step, sends it.
                        if (secondWriteLength > WriteCacheSize)
                        {
                            index += firstWriteLength;
                        }
                        else
                        {
                            WriteCacheStream.Write(bufferWrapper.Buffer, index + firstWriteLength, secondWriteLength);
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }


            // Sends whatever is cached, possibly zero bytes, then ends this file's object.
            if (bufferWrapper.FileMetadata.EndOfFile)
            {
                var remainingBytesCount = (int) WriteCacheStream.Position;
                tsmWriteStream.Write(WriteCacheStream.GetBuffer(), 0, remainingBytesCount);
                ThreadMonitor.TotalBytesWritten += remainingBytesCount;
                ThreadMonitor.GetFileCopyStats(bufferWrapper.FileMetadata.FileCopyGuid).BytesWritten = tsmWriteStream.Length;
                tsmWriteStream.Close();
                // Cleared so the next buffer opens a new object and the finally block does not
                // treat this file as unfinished.
                tsmWriteStream = null;

                WriteCacheStream.Seek(0, SeekOrigin.Begin);
                ThreadMonitor.WriterFileIsClosed.Set();
            }
        }
    }
}

/*
 * Reads a file out of a TsmSession and feeds it into the copy pipeline. Read opens a
 * TsmReadStream, deserializes the file header, registers a FileCopyStats entry with the
 * ThreadMonitor, then loops taking buffers from the BufferPool, filling them from the stream and
 * handing them on through EnqueueBuffer or ProcessFileRange. The loop ends when EnqueueBuffer
 * reports completion, the last range is done, the pool yields no buffer, or another thread has
 * failed or stopped. Errors are queued on the ThreadMonitor and reported to the caller as
 * Guid.Empty instead of being thrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Diagnostics;
using Melretro.IO.File;

namespace Melretro.IO.TSM
{
    internal sealed class TsmReader : ReaderBase
    {
        private readonly TsmSession tsmSession;

        internal TsmReader(FileReaderQueue fileReaderQueue, BufferPool bufferPool, Compression.CompressorMode compressorMode, ThreadMonitor threadMonitor, TsmSession tsmSession)
            : base(fileReaderQueue, bufferPool, compressorMode, threadMonitor)
        {
            this.tsmSession = tsmSession;
        }

        /// <summary>
        /// The overloads that start from an existing FileHeader throw; only the source-path
        /// overload below reads from the session.
        /// </summary>
        internal override Guid Read(FileHeader newFileHeader, string destinationDirectory, string destinationFilename)
        {
            throw new NotSupportedException();
        }

        internal override Guid Read(FileHeader newFileHeader, string destinationDirectory, string destinationFilename, string fileRanges)
        {
            throw new NotSupportedException();
        }

        internal override Guid Read(string sourceDirectory, string sourceFilename,
                                    string destinationDirectory, string destinationFilename, string fileRangesString)
        {
            #region Initialization
            // Set before the try block, so it stays set whether the read succeeds or ends in the
            // catch.
            ThreadMonitor.FileCopierResettable = true;
            #endregion

            try
            {
                #region Local Declarations
                Guid fileCopyGuid;
                #endregion

                #region Preprocess PartialFileRanges
                // A null range string means the whole file is read in buffer-sized blocks;
                // otherwise ranges are taken from the queue one at a time.
                Queue<PartialFileRange> rangeQueue = null;
                //Parse the range string into a queue of ranges to read...
                if (fileRangesString != null)
                    rangeQueue = PartialFileRange.GetFileRanges(fileRangesString);
                #endregion

                #region Read The File
                // The using block disposes the stream on every exit, including the breaks and any
                // exception that reaches the catch.
                using (TsmReadStream sourceStream = new TsmReadStream(this.tsmSession, sourceDirectory, sourceFilename))
                {
                    #region Prepare For Reading File

                    #region Stopwatch To Monitor Read Time
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();
                    #endregion

                    #region Read File Header
                    // The header must come first: it sets FileHeader, which the FileMetadata built
                    // next uses, and the reads that follow start after the bytes the formatter
                    // consumed.
                    ReadFileHeader(sourceStream);
                    #endregion

                    #region Construct File Metadata
                    FileMetadata fileMetadata =
                        new FileMetadata(
                        FileHeader,
                        sourceDirectory,
                        sourceFilename,
                        destinationDirectory,
                        destinationFilename);
                    // Copied out so it can be returned after the using block ends.
                    fileCopyGuid = fileMetadata.FileCopyGuid;
                    #endregion

                    #region Add File Copy Stats To Thread Monitor
                    // CopyTime on this entry is filled in after the loop, once the stopwatch
                    // stops.
                    FileCopyStats fileCopyStats = new FileCopyStats(fileMetadata.FileCopyGuid, fileMetadata.FileHeader.OriginalFileLength);
                    this.ThreadMonitor.AddFileCopyStats(fileCopyStats);
                    #endregion

                    #region Local Variables Used During File Read
                    long offset = 0, length = 0;
                    // isStartOfFile true means the next range must be dequeued and sought to;
                    // lastRangeToRead turns true when the final range has been taken.
                    bool isStartOfFile = true, lastRangeToRead = false;
                    #endregion

                    #endregion

                    #region Loop Through The File Chunks
                    while (true)
                    {
                        // In range mode the loop stops only when a range has just finished and it
                        // was the last: with two ranges, the first ends, isStartOfFile is true but
                        // lastRangeToRead is false, so the second is started.
                        if (ThreadMonitor.ExceptionThrown ||
                            ThreadMonitor.Compressor.Stopped ||
                            ThreadMonitor.FileWriter.Stopped ||
                            (
                                (rangeQueue != null)
                                && isStartOfFile
                                && lastRangeToRead
                            )
                            )
                        {
                            #region Stop Reading
                            break; //Range or stop requested...
                            #endregion
                        }

                        #region Get Buffer From Buffer Pool To Hold Read Data
                        // The base Dequeue blocks while the pool is empty and returns null only
                        // when it is empty and ProducerThreadStopped is set.
                        BufferWrapper bufferWrapper = BufferPool.Dequeue();
                        if (bufferWrapper == null)
                        {
                            #region Wait For Buffer To Become Available
                            // This loop sleeps in 1 ms steps until an exception is recorded or the
                            // compressor or file writer stops; it has no other exit.
                            while (true)
                            {
                                if (ThreadMonitor.ExceptionThrown ||
                                    ThreadMonitor.Compressor.Stopped ||
                                    ThreadMonitor.FileWriter.Stopped)
                                {
                                    break; //Problem in another thread; stop immediately...
                                }

                                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(1));
                            }
                            #endregion

                            break; //No buffer available; stop reading...
                        }

                        // Filling happens under the wrapper's lock, so it is serialized with any
                        // other code that locks the same wrapper.
                        lock (bufferWrapper)
                        {
                            #region Prepare The Buffer Wrapper
                            // Each buffer gets its own FileMetadata instance built from the file's
                            // metadata rather than a shared reference.
                            bufferWrapper.FileMetadata = new FileMetadata(fileMetadata);
                            #endregion

                            #region Perform The TsmReadStream
                            int bytesRead;
                            if (rangeQueue == null) //No special file ranges defined
                            {
                                bytesRead = ReadBlock(sourceStream, bufferWrapper.Buffer, FileReadBufferSize);
                                ThreadMonitor.TotalBytesRead += bytesRead;

                                // A true result from EnqueueBuffer is the only normal end of a
                                // whole-file read; the other exits are a stop, a failure or an
                                // empty pool.
                                if (EnqueueBuffer(bufferWrapper, bytesRead))
                                    break;
                            }
                            else //Range string has been defined
                            {
                                #region Read The File Ranges

                                #region Initialize On First Iteration
                                // Example: with ranges (100, 50) then (400, 20), the first pass
                                // takes offset 100 and length 50, leaves one range so
                                // lastRangeToRead stays false, and seeks to byte 100.
                                if (isStartOfFile) //Initialization logic on first iteration...
                                    {
                                        PartialFileRange range = rangeQueue.Dequeue();
                                        offset = range.Offset;
                                        length = range.Length;

                                        if (rangeQueue.Count == 0)
                                            lastRangeToRead = true;

                                        //Seek the stream to the first byte of the first range...
                                        sourceStream.Seek(offset, SeekOrigin.Begin);
                                    }
                                #endregion

                                bytesRead = sourceStream.Read(bufferWrapper.Buffer, 0, FileReadBufferSize);
                                ThreadMonitor.TotalBytesRead += bytesRead;

                                // offset and length go by reference so ProcessFileRange can update
                                // them across buffers, and its result becomes the new
                                // isStartOfFile that decides whether the next range is started.
                                isStartOfFile = ProcessFileRange(bufferWrapper, lastRangeToRead, bytesRead,
                                                                 ref offset, ref length);

                                #endregion
                            }
                            #endregion
                        }
                        #endregion
                    }
                    #endregion

                    #region Stop Stopwatch That Monitors Read Time
                    // Stopped inside the using block, so CopyTime covers the header and all chunk
                    // reads but not stream disposal.
                    stopwatch.Stop();
                    fileCopyStats.CopyTime = stopwatch.Elapsed;
                    #endregion
                }
                #endregion

                return fileCopyGuid;
            }
            catch (Exception e)
            {
                // Any failure, including a header error wrapped below, is queued and sets
                // ExceptionThrown, which this loop checks; TsmCopier.AfterFileCopy treats
                // Guid.Empty as a failed copy.
                ThreadMonitor.AddException(e);
                return Guid.Empty;
            }
        }

        private void ReadFileHeader(TsmReadStream tsmReadStream)
        {
            try
            {
                // The binder decides which types the serialized header may resolve to during
                // Deserialize.
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new FileHeaderBinder();
                FileHeader = (FileHeader)bf.Deserialize(tsmReadStream);
            }
            catch (Exception e)
            {
                // The original exception is kept as the inner exception, and the catch in Read
                // then queues this wrapper.
                throw new MelretroIOException(
                    string.Format("Could not read file header because of: {0}", e.Message), e);
            }
        }
    }
}

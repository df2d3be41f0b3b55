/*
 * Consumes filled buffers from the writer queue and uploads them to cloud objects through a
 * fixed-size write cache. Write runs until it is stopped or fails. It opens a cloud stream from
 * the first buffer of each file and closes it when a buffer flagged EndOfFile arrives, returning
 * each buffer to the pool after writing. Shutdown always goes through ReleaseResources, which
 * removes a half-written object, records errors on ThreadMonitor and signals WriterFileIsClosed.
 */
using System;
using System.IO;
using Melretro.IO.File;

namespace Melretro.IO.Cloud
{
   internal sealed class CloudWriter : WriterBase
   {
      #region private fields

      /// <summary>
      /// Non-null only while a file is being written. A null value between files makes the next
      /// buffer open a new object.
      /// </summary>
      private Stream _cloudWriteStream;
      private readonly CloudSession _cloudSession;

      #endregion


      #region internal constructors

      public CloudWriter(
      FileWriterQueue fileWriterQueue,
         BufferPool bufferPool,
         Compression.CompressorMode compressorMode,
         ThreadMonitor threadMonitor,
         CloudSession cloudSession)
         : base(
         fileWriterQueue,
         bufferPool,
         compressorMode,
         threadMonitor)
      {
         _cloudSession = cloudSession;
      }

      #endregion

      #region internal functions

      internal override void Write()
      {
         // Declared outside the loop so that ReleaseResources can find the last file opened.
         string destinationDirectory = string.Empty;
         string destinationFilename = string.Empty;

         try
         {
            WriteCache = new byte[WriteCacheSize];
            // The last argument makes GetBuffer usable. The stream cannot grow past
            // WriteCacheSize, which is why WriteToCloud splits buffers.
            WriteCacheStream = new MemoryStream(WriteCache, 0, WriteCacheSize, true, true);

            SetRunning();
            while (true)
            {
               // Leaves only when a stop is requested, the producer has stopped and the queue is
               // drained, so queued buffers are still written.
               if (Stopping && FileWriterQueue.ProducerThreadStopped && FileWriterQueue.Count == 0)
               {
                  break;
               }

               try
               {
                  var bufferWrapper = FileWriterQueue.Dequeue();
                  if (bufferWrapper == null)
                     break;

                  lock (bufferWrapper)
                  {
                     if (bufferWrapper.FileMetadata == null)
                     {
                        throw new MelretroIOException("File metadata is not set!");
                     }

                     if (_cloudWriteStream == null)
                     {
                        destinationDirectory = bufferWrapper.FileMetadata.DestinationDirectory;
                        destinationFilename = bufferWrapper.FileMetadata.DestinationFilename;
                        _cloudWriteStream = _cloudSession.OpenStreamForWrite(destinationDirectory, destinationFilename);

                        // In Compress mode the file header is written before any data.
                        if (CompressorMode == Compression.CompressorMode.Compress)
                        {
                           WriteFileHeader(bufferWrapper.FileMetadata.FileHeader, 0);
                        }
                     }
                     WriteToCloud(bufferWrapper);
                     BufferPool.Enqueue(bufferWrapper);
                  }
               }
               catch (Exception exception)
               {
                  // A single failed buffer ends the writer, and the exception is recorded rather
                  // than thrown.
                  ThreadMonitor.AddException(exception);
                  break;
               }
            }
         }
         finally
         {
            ReleaseResources(destinationDirectory, destinationFilename);
         }
      }

      private void ReleaseResources(string blobAddress, string fileName)
      {
         WriteCacheStream.Close();

         try
         {
            // A stream still open here means EndOfFile never arrived, so the partial object is
            // disposed and then deleted.
            if (_cloudWriteStream != null)
            {
               _cloudWriteStream.Dispose();
               _cloudWriteStream = null;

               try
               {
                  string fileFullPath = Path.Combine(blobAddress, fileName);
                  _cloudSession.DeleteFile(fileFullPath);
               }
               catch (Exception exception)
               {
                  throw new IOException(string.Format("File object {0} was still open when Cloud writer was shutting down. However, this file object could not be deleted from Cloud, and is invalid.", blobAddress), exception);
               }

               // If no earlier exception explains the unfinished file, one is recorded here.
               if (!ThreadMonitor.ExceptionThrown)
               {
                  throw new IOException(string.Format("There was no exception thrown during the file copying, but the file {0} was not closed.", blobAddress));
               }
            }
         }
         catch (Exception e)
         {
            ThreadMonitor.AddException(e);
         }
         finally
         {
            // Always signalled, so a copier waiting in AfterFileCopy does not sit out its full
            // timeout.
            ThreadMonitor.WriterFileIsClosed.Set();

            FileWriterQueue.ConsumerThreadStopped = true;
            BufferPool.ProducerThreadStopped = true;
            SetStopped();
         }
      }

      private void WriteToCloud(BufferWrapper bufferWrapper)
      {
         // The strict less-than sends a buffer that would exactly fill the cache through the flush
         // path, so a full cache is never left unflushed.
         if ((WriteCacheStream.Position + bufferWrapper.Length) < WriteCacheSize)
         {
            WriteCacheStream.Write(bufferWrapper.Buffer, 0, bufferWrapper.Length);
         }
         else
         {
            int start = 0; int block; int bufferWrapperCount;
            //This while loop will handle cases where bufferWrapper.Length is big enough to write more than one time to the cache before finishing.
            while (true)
            {
               //Using Cache size because memory stream needs to fill up.
               block = (int)(WriteCacheSize - WriteCacheStream.Position);
               // Example with WriteCacheSize 100, cache position 70 and a 150-byte buffer: 30
               // bytes fill and flush the cache, a further 100 bytes are flushed, and the last 20
               // stay cached at position 20.
               bufferWrapperCount = bufferWrapper.Length - start - block;
               WriteCacheStream.Write(bufferWrapper.Buffer, start, block);
               _cloudWriteStream.Write(WriteCacheStream.GetBuffer(), 0, WriteCacheSize);
               ThreadMonitor.TotalBytesWritten += WriteCacheSize;
               WriteCacheStream.Seek(0, SeekOrigin.Begin);
               if (bufferWrapperCount > 0)
               {
                  if (bufferWrapperCount > WriteCacheSize)
                  {
                     start = start + block; //move to next block
                  }
                  else
                  {
                     WriteCacheStream.Write(bufferWrapper.Buffer, start + block, bufferWrapperCount);
                     break;
                  }
               }
               else
               {
                  break;
               }
            }
         }
         if (bufferWrapper.FileMetadata.EndOfFile)
         {
            //Make sure we’re done writing
            int remainder = (int)WriteCacheStream.Position;
            // Writes only the cached tail up to the current position, because the array may still
            // hold older bytes beyond it.
            _cloudWriteStream.Write(WriteCacheStream.GetBuffer(), 0, remainder);
            ThreadMonitor.TotalBytesWritten += remainder;
            // BytesWritten is taken from the cloud stream's Length, so that stream must support
            // Length.
            ThreadMonitor.GetFileCopyStats(bufferWrapper.FileMetadata.FileCopyGuid).BytesWritten = _cloudWriteStream.Length;
            _cloudWriteStream.Close();
            _cloudWriteStream = null;
            WriteCacheStream.Seek(0, SeekOrigin.Begin);
            ThreadMonitor.WriterFileIsClosed.Set();
         }
      }

      #endregion

   }
}

/*
 * Streams a file out of cloud storage into pooled buffers for the copy pipeline. Read opens the
 * cloud stream, deserializes the file header at its start and registers copy statistics with the
 * shared ThreadMonitor. It then fills buffers from the pool, either through the whole remaining
 * stream or range by range. Any exception is recorded on ThreadMonitor instead of thrown, and
 * Guid.Empty is returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Melretro.IO.Compression;
using Melretro.IO.File;

namespace Melretro.IO.Cloud
{
   internal sealed class CloudReader : ReaderBase
   {
      #region private fields

      private readonly CloudSession _cloudSession;

      #endregion

      #region internal constructor

      internal CloudReader(
         FileReaderQueue fileReaderQueue,
         BufferPool bufferPool,
         Compression.CompressorMode compressorMode,
         ThreadMonitor threadMonitor,
         CloudSession cloudSession)
         : base(
            fileReaderQueue,
            bufferPool,
            compressorMode,
            threadMonitor)
      {
         _cloudSession = cloudSession;
      }

      #endregion
      #region internal function

      /// <summary>
      /// Only the path-based overload with a range string is supported; both overloads that take a
      /// FileHeader throw NotSupportedException.
      /// </summary>
      internal override Guid Read(FileHeader newFileHeader, string destinationDirectory, string destinationFilename)
      {
         throw new NotSupportedException();
      }

      internal override Guid Read(FileHeader newFileHeader, string destinationDirectory, string destinationFilename, string fileRanges)
      {
         throw new NotSupportedException();
      }

      internal override Guid Read(string sourceDirectory, string sourceFilename, string destinationDirectory, string destinationFilename, string fileRangesString)
      {
         ThreadMonitor.FileCopierResettable = true;
         try
         {
            var fileCopyGuid = Guid.Empty;
            Queue<PartialFileRange> fileRanges = null;
            // A null range string means copy everything after the header. Otherwise
            // PartialFileRange parses the string into a queue that is consumed in order.
            if (fileRangesString != null)
               fileRanges = PartialFileRange.GetFileRanges(fileRangesString);

            using (var cloudStream = _cloudSession.OpenStreamForRead(sourceDirectory, sourceFilename))
            {
               var stopwatch = new Stopwatch();
               stopwatch.Start();

               // The header is read first so that later reads continue from the data that follows
               // it.
               ReadFileHeader(cloudStream);
               var fileMetadata = new FileMetadata(FileHeader, sourceDirectory, sourceFilename, destinationDirectory, destinationFilename);
               fileCopyGuid = fileMetadata.FileCopyGuid;

               var fileCopyStats = new FileCopyStats(fileMetadata.FileCopyGuid, fileMetadata.FileHeader.OriginalFileLength);
               ThreadMonitor.AddFileCopyStats(fileCopyStats);

               // offSet and length track the current range. first is true when the next pass must
               // start a new range, and isFinalRange marks that the queue has been emptied.
               long offSet = 0;
               long length = 0;
               var first = true;
               var isFinalRange = false;
               // The range exit fires only after the last range has been dequeued and
               // ProcessFileRange has set first back to true.
               while (true)
               {
                  //bail if there was anything that would've caused the app to blow chowder
                  if (ThreadMonitor.ExceptionThrown || ThreadMonitor.Compressor.Stopped || ThreadMonitor.FileWriter.Stopped ||
                      (fileRanges != null && first && isFinalRange))
                  {
                     break;
                  }

                  var bufferWrapper = BufferPool.Dequeue();
                  // With no free buffer the reader polls every millisecond. The inner loop exits
                  // only on an exception or a stopped compressor or writer, and reading then ends.
                  if (bufferWrapper == null)
                  {
                     while (true)
                     {
                        //your turn is pending.... check to see if there is a reason to continue to wait
                        if (ThreadMonitor.ExceptionThrown || ThreadMonitor.Compressor.Stopped || ThreadMonitor.FileWriter.Stopped)
                        {
                           break;
                        }

                        //not time yet, wait a second and try again.
                        Thread.Sleep(TimeSpan.FromMilliseconds(1));
                     }
                     break;
                  }

                  // Each buffer gets its own FileMetadata instance built from the file's metadata,
                  // since buffers of one file sit in the queue together.
                  lock (bufferWrapper)
                  {
                     //yippee, your turn....
                     bufferWrapper.FileMetadata = new FileMetadata(fileMetadata);
                     int bytesRead;
                     //read it all
                     if (fileRanges == null)
                     {
                        bytesRead = ReadBlock(cloudStream, bufferWrapper.Buffer, FileReadBufferSize);
                        ThreadMonitor.TotalBytesRead += bytesRead;
                        // The order of this check matters. A zero-byte read ends the loop without
                        // enqueueing, and otherwise the loop ends only when EnqueueBuffer returns
                        // true and the stream is at its end.
                        if (bytesRead == 0 || (EnqueueBuffer(bufferWrapper, bytesRead) && cloudStream.Position == cloudStream.Length))
                           break;
                     }
                     else
                     {
                        if (first)
                        {
                           var range = fileRanges.Dequeue();
                           offSet = range.Offset;
                           length = range.Length;
                           if (fileRanges.Count == 0)
                              isFinalRange = true;
                           // Seeking from SeekOrigin.Begin means range offsets count from the
                           // start of the stream, header bytes included.
                           cloudStream.Seek(offSet, SeekOrigin.Begin);
                        }
                        bytesRead = cloudStream.Read(bufferWrapper.Buffer, 0, FileReadBufferSize);
                        ThreadMonitor.TotalBytesRead += bytesRead;
                        // The return value becomes first: true makes the next pass dequeue and
                        // seek to another range, or end the loop after the final range.
                        first = ProcessFileRange(bufferWrapper, isFinalRange, bytesRead, ref offSet, ref length);
                     }
                  }
               }
               stopwatch.Stop();
               fileCopyStats.CopyTime = stopwatch.Elapsed;
            }
            return fileCopyGuid;
         }
         catch (Exception exception)
         {
            ThreadMonitor.AddException(exception);
            // Guid.Empty tells CloudCopier.AfterFileCopy to check for the recorded exception.
            return Guid.Empty;
         }
      }

      #endregion

      #region private function

      void ReadFileHeader(Stream cloudStream)
      {
         try
         {
            BinaryFormatter deserializer = new BinaryFormatter();
            deserializer.Binder = new FileHeaderBinder();
            // The binder decides how type names stored in the stream resolve to types. Any failure
            // is wrapped in MelretroIOException, with the original kept as the inner exception.
            FileHeader = (FileHeader)deserializer.Deserialize(cloudStream);
         }
         catch (Exception exception)
         {
            throw new MelretroIOException(string.Format("Could not read file header because of: {0}", exception.Message), exception);
         }
      }
      #endregion
   }
}

/*
 * Builds a copy pipeline between local files and cloud storage. The compressor mode decides which
 * side reads and which side writes, and the background threads start once both are in place.
 * Before each file it checks for exceptions the background threads have recorded. After each file
 * it can block until the writer signals that the destination object is closed.
 */
using System;

namespace Melretro.IO.Cloud
{
   public sealed class CloudCopier : CopyEngineBase
   {
      #region private fields

      readonly CloudSession _CloudSession;
      readonly bool _IsDecompressMode;

      #endregion

      #region constructor

      public CloudCopier(
         CloudSession cloudSession,
         Compression.CompressorMode compressorMode,
         CompressionLevel compressionLevel,
         int numCompressorThreads,
         EncryptionType encryptionType,
         string encryptionKey,
         bool noBuffering,
         int fileCopierBufferSize,
         bool waitForDestinationFileClose)
         : base(
            compressorMode,
            compressionLevel,
            numCompressorThreads,
            encryptionType,
            encryptionKey,
            fileCopierBufferSize,
            waitForDestinationFileClose)
      {
         _CloudSession = cloudSession;
         _IsDecompressMode = (compressorMode == Compression.CompressorMode.Decompress);

         // Compress pairs a local file reader with a cloud writer, so data is uploaded. Decompress
         // pairs a cloud reader with a local file writer, so data is read back from the cloud. Any
         // other value, such as an integer cast to the enum, throws.
         switch (compressorMode)
         {
         case Compression.CompressorMode.Compress:
            Reader = new File.FileReader(FileReaderQueue, BufferPool, compressorMode, ThreadMonitor);
            Writer = new CloudWriter(FileWriterQueue, BufferPool, compressorMode, ThreadMonitor, cloudSession);
            break;

         case Compression.CompressorMode.Decompress:
            Reader = new CloudReader(FileReaderQueue, BufferPool, compressorMode, ThreadMonitor, cloudSession);
            Writer = new File.FileWriter(FileWriterQueue, BufferPool, noBuffering, compressorMode, ThreadMonitor);
            break;

         default:
            throw new NotSupportedException(string.Format("Invalid compression Mode '{0}'", compressorMode));
         }

         // Runs only after both Reader and Writer have been assigned.
         StartBackgroundThreads();
      }

      #endregion

      #region private function region

      protected override void BeforeFileCopy(string sourceDirectory, string sourceFilename, string destinationDirectory, string destinationFilename)
      {
         CheckForBackgroundThreadExceptions();
      }

      protected override void AfterFileCopy(Guid fileCopyGuid, string destinationDirectory, string destinationFilename)
      {
         // CloudReader.Read returns Guid.Empty after recording an exception, so a failed read is
         // checked here straight away.
         if (fileCopyGuid == Guid.Empty)
         {
            CheckForBackgroundThreadExceptions();
         }

         if (WaitForDestinationFileClose)
         {
            // Waits up to DestinationFileCloseWaitSeconds for CloudWriter to set
            // WriterFileIsClosed, and on timeout checks nothing. Resetting after a signal makes
            // the next file wait for its own close.
            if (ThreadMonitor.WriterFileIsClosed.WaitOne(TimeSpan.FromSeconds(DestinationFileCloseWaitSeconds)))
            {
               ThreadMonitor.WriterFileIsClosed.Reset();
               CheckForBackgroundThreadExceptions();
            }
         }
      }
      #endregion
   }
}

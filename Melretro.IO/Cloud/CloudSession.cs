/*
 * Adapts a pluggable cloud storage backend to the StorageSession contract. A static constructor
 * loads one adapter factory per cloud device through reflection. Each instance picks the factory
 * for its storage type, builds a connection from the options and connects during construction.
 * Most operations forward to the connected storage instance, with full-path calls passing an empty
 * directory. CreateCopyEngine hands the session to a CloudCopier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Brabefen.StorageCommon;

namespace Melretro.IO.Cloud
{
   public sealed class CloudSession : StorageSession
   {
      #region private fields

      private const string AzureName = "Azure";
      private const string AmazonName = "Amazon";
      private static readonly IDictionary<StorageDevice, IStorageFactory> StorageFactoryMap;
      private readonly IStorage _storageInstance;

      #endregion

      #region public constructor

      /// <summary>
      /// Both adapters load when the type is first used, so a missing DLL breaks every
      /// CloudSession, not only the device that needs it. The failure surfaces as
      /// TypeInitializationException.
      /// </summary>
      static CloudSession()
      {
         StorageFactoryMap = new Dictionary<StorageDevice, IStorageFactory>();
         StorageFactoryMap[StorageDevice.Azure] = InitializeStorage(AzureName);
         StorageFactoryMap[StorageDevice.Amazon] = InitializeStorage(AmazonName);
      }

      public CloudSession(StorageOptions cloudOptions) : base(cloudOptions.StorageType)
      {
         // Only Azure and Amazon are mapped, so Disk or TSM throws KeyNotFoundException here.
         var factory = StorageFactoryMap[cloudOptions.StorageType];
         // The factory supplies the connection string template, and the options fill it in.
         var connectionString = cloudOptions.GetConnectionString(factory.ConnectionStringTemplate);
         var connectionData = factory.CreateConnectionData(connectionString);
         _storageInstance = factory.CreateInstance();
         _storageInstance.Connect(connectionData);
      }

      #endregion

      #region public functions

      public override void Dispose()
      {
         // Locking the storage instance keeps the connected check and Close together against any
         // other code that locks the same object.
         lock (_storageInstance)
         {
            if (_storageInstance.IsConnected)
            {
               _storageInstance.Close();
            }
         }
         base.Dispose();
      }

      public Stream OpenStreamForWrite(string destinatioDirectory, string destinationFilename)
      {
         return _storageInstance.OpenForWrite(destinatioDirectory, destinationFilename);
      }

      public Stream OpenStreamForRead(string destinatioDirectory, string destinationFilename)
      {
         return _storageInstance.OpenForRead(destinatioDirectory, destinationFilename);
      }

      /// <summary>
      /// Rewinds input to position 0 first, so input must be seekable. It copies in 8 KB chunks
      /// until Read returns 0 and leaves output positioned where writing ended.
      /// </summary>
      public static void CopyStream(Stream input, Stream output)
      {
         var inputBuffer = new byte[8192];
         input.Seek(0, SeekOrigin.Begin);
         int bytesread;
         while ((bytesread = input.Read(inputBuffer, 0, inputBuffer.Length)) > 0)
         {
            output.Write(inputBuffer, 0, bytesread);
         }
      }

      public override void SimpleFileCopy(String sourceFullPath, String destinationFullPath, int fileCopierBufferSize)
      {
         using (Stream sourceFileStream = OpenStreamForRead(string.Empty, sourceFullPath))
         {
            // CreateNew throws IOException if the destination file already exists.
            using (var destinationFileStream = new FileStream(destinationFullPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
               var buffer = new byte[fileCopierBufferSize];
               int bytesRead;
               // The last pass writes zero bytes after Read returns 0, and the loop then ends.
               do
               {
                  bytesRead = sourceFileStream.Read(buffer, 0, fileCopierBufferSize);
                  destinationFileStream.Write(buffer, 0, bytesRead);
               } while (bytesRead > 0);
            }
         }
      }

      public override List<string> GetSubdirectories(string directoryPath)
      {
         return _storageInstance.GetSubdirectories(directoryPath);
      }

      public override List<string> GetFilesInDirectory(string directoryPath)
      {
         return _storageInstance.GetFilesInDirectory(directoryPath);
      }

      public override bool DirectoryExists(IBackupSetInfo backupSetInfo)
      {
         return DirectoryExists(backupSetInfo.BackupSetDirectoryName);
      }

      public override bool DirectoryExists(string directoryPath)
      {
         return _storageInstance.DirectoryExists(directoryPath);
      }

      public override Stream ConstructReadStream(string filefullPath)
      {
         // Passing string.Empty as the directory means the full path is given as the file name, as
         // in the other full-path members.
         return OpenStreamForRead(string.Empty, filefullPath);
      }

      public override Stream ConstructWriteStream(string filefullPath, bool compressed)
      {
         return OpenStreamForWrite(string.Empty, filefullPath);
      }

      public override Stream ConstructWriteStream(IBackupSetInfo backupSetInfo, string fileName, bool isCompressed, bool noBuffering, long fileLength)
      {
         return OpenStreamForWrite(backupSetInfo.BackupSetDirectory, fileName);
      }

      public override Stream ConstructReadStream(IBackupSetInfo backupSetInfo, string fileName)
      {
         return OpenStreamForRead(backupSetInfo.BackupSetDirectoryName, fileName);
      }

      public override bool FileExists(string fileFullPath)
      {
         return _storageInstance.Exists(string.Empty, fileFullPath);
      }

      public override void DeleteDirectory(string directoryPath, bool recursiveDelete)
      {
         _storageInstance.DeleteDirectory(directoryPath);
      }

      public override void DeleteFile(string fileFullPath)
      {
         _storageInstance.Delete(string.Empty, fileFullPath);
      }

      public override void CreateDirectory(string directoryPath)
      {
      }

      /// <summary>
      /// rootFolder is not used, and false is always passed for waitForDestinationFileClose, so
      /// CloudCopier never waits for the writer's close signal. CloudCopier takes noBuffering
      /// before the buffer size, which is why those two arguments swap places here.
      /// </summary>
      public override CopyEngineBase CreateCopyEngine(string rootFolder, Compression.CompressorMode compressorMode, CompressionLevel compressionLevel, int numCompressorThreads,
         EncryptionType encryptionType, string encryptionKey, int fileCopierBufferSize, bool fileOpenNoBuffering, bool waitForDestinationFileClose)
      {
         return new CloudCopier(this, compressorMode, compressionLevel, numCompressorThreads, encryptionType, encryptionKey, fileOpenNoBuffering, fileCopierBufferSize, false);
      }

      #endregion

      #region private functions

      private static IStorageFactory InitializeStorage(string name)
      {
         // For the name Azure this yields Brabefen.AzureAdapter.dll, which is looked up in the
         // directory of the entry assembly.
         var assemblyName = string.Format("Brabefen.{0}Adapter.dll", name);
         var factoryName = "Brabefen.Storage.StorageFactory";
         // The factory is the value of the public static Instance property on
         // Brabefen.Storage.StorageFactory. Any missing link in this chain throws.
         return (IStorageFactory)Assembly.LoadFile(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), assemblyName))
            .GetType(factoryName)
            .GetProperty("Instance", BindingFlags.Public | BindingFlags.Static)
            .GetGetMethod()
            .Invoke(null, null);
      }
      #endregion
   }
}

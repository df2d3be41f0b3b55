namespace Melretro.IO.TSM
{
   /// <summary>
   /// Messages, names and limits for TSM access. Per-call buffer sizes range from MinBufferSize (1
   /// MiB) to MaxBufferSize (4 MiB), with the default equal to the minimum.
   /// </summary>
   public static class TSMConstants
   {
      internal const string UnknownProviderGeneric = "Unknown tape vendor.";
      /// <summary>
      /// The native API library is loaded by this file name. These messages cover it being absent
      /// or of an incompatible version.
      /// </summary>
      internal const string TsmLibraryNotFound = "TSM library tsmapi.dll not found.";
      internal const string TsmLibraryVersionMismatch = "TSM library tsmapi.dll version is incompatible.";
      internal const string TsmNotReady = "The TSM environment and session have not been initialized.";
      /// <summary>
      /// Format strings with one {0} placeholder for the rejected offset or byte count, so
      /// string.Format must be given exactly that argument.
      /// </summary>
      internal const string StreamWriteInvalidOffset = "TapeStream Error: Cannot write buffer to tape provider, offset of {0} is invalid.";
      internal const string StreamWriteInvalidCount = "TapeStream Error: Cannot write buffer to tape provider, byte count of {0} is invalid.";
      internal const string StreamReadInvalidOffset = "TapeStream Error: Cannot read from tape provider buffer, offset of {0} is invalid.";
      internal const string StreamReadInvalidCount = "TapeStream Error: Cannot read from tape provider buffer, byte count of {0} is invalid.";
      /// <summary>
      /// Raised when the stream is used in a direction it was not opened for.
      /// </summary>
      internal const string InvalidOperationWrite = "TSM has not been opened for writing.";
      internal const string InvalidOperationRead = "TSM has not been opened for reading.";
      internal const string DataBufferEmpty = "Cannot perform read operation, data buffer is not initialized.";

      #region All of the enums and structs

      /// <summary>
      /// Every backup uses this single filespace name and type.
      /// </summary>
      internal const string FilespaceName = "MelretroSPbackup";
      internal const string FilespaceType = "MelretroSPbackupFilespace";
      /// <summary>
      /// Backup Application in TSM
      /// </summary>
      internal const string ApplicationType = "Backup";
      /// <summary>
      /// Drive letter for the DOS filespace attributes, which hold a single char.
      /// </summary>
      internal const char FilespaceDriveLetter = 'C';

      /// <summary>
      /// Result code that identifies a filespace which is already registered.
      /// </summary>
      internal const int FileSpaceAlreadyRegistered = 2062;

      /// <summary>
      /// Specifies the minimum allowable buffer size for data in a single TapeStream.Read or TapeStream.Write 
      /// operation. This value is 1MB (1048576).
      /// </summary>
      internal const int MinBufferSize = 1 * 1024 * 1024;

      /// <summary>
      /// Specifies the maximum allowable buffer size for data in a single TapeStream.Read or TapeStream.Write 
      /// operation. This value is 4MB.
      /// </summary>
      internal const int MaxBufferSize = 4 * 1024 * 1024;

      /// <summary>
      /// Specifies the default buffer size for data in a single TapeStream.Read or TapeStream.Write 
      /// operation. This value is 1MB.
      /// </summary>
      internal const int DefaultBufferSize = 1 * 1024 * 1024;
      #endregion

      #region From SQLsafe.SharedConstants
      /// <summary>
      /// Verbatim string holding a single backslash as the backup set root.
      /// </summary>
      public const string TsmBackupSetRoot = @"\";

      /// <summary>
      /// The default TSM Server port to connect to.
      /// </summary>
      public const int DefaultTsmServerPort = 1500;

      /// <summary>
      /// The default file length (in GB) to use when writing to TSM.
      /// </summary>
      public const long DefaultTsmFileLength = 1000;

      /// <summary>
      /// The default bytes per sector setting to use when writing to TSM.
      /// </summary>
      public const int DefaultTsmBytesPerSector = 512;

      /// <summary>
      /// The registry key for the TSM backup client.
      /// </summary>
      internal const string RegistryKeyTsmBackupClient = @"SOFTWARE\IBM\ADSM\CurrentVersion\BackupClient";

      /// <summary>
      /// The name of the value in <see cref="RegistryKeyTsmBackupClient"/>
      /// that contains the path to the TSM API client options file (dsm.opt).
      /// This path is to a directory, not the full path to dsm.opt.
      /// </summary>
      internal const string RegistryKeyClientOptionsPath = "Path";

      /// <summary>
      /// The name of the TSM API client options file (dsm.opt).
      /// </summary>
      internal const string DefaultTsmClientOptionsFilename = "dsm.opt";
      #endregion
   }
}

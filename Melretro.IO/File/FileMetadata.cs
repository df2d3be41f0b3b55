/*
 * Bundles one copy's header, source paths and destination paths under a GUID that is created when
 * the object is built. The copy constructor carries that GUID over, so a duplicate refers to the
 * same copy. EndOfFile is the only value that can change after construction, and it has no
 * locking.
 */
using System;
using System.IO;

namespace Melretro.IO.File
{
    /// <summary>
    /// Provide metadata about a file that is being copied, which is available to both the file reader thread and file writer thread
    /// </summary>
    internal sealed class FileMetadata
    {
        #region Constructors
        /// <summary>
        /// Takes the source directory and name from the header, so a null header throws
        /// NullReferenceException here.
        /// </summary>
        internal FileMetadata(FileHeader fileHeader, string destinationDirectory, string destinationFilename)
            : this(fileHeader, fileHeader.SourceDirectory, fileHeader.SourceFilename, destinationDirectory, destinationFilename)
        {
        }

        /// <summary>
        /// Stores its arguments as given, without checks. The source values may differ from the
        /// header's.
        /// </summary>
        internal FileMetadata(FileHeader fileHeader, string sourceDirectory, string sourceFilename, string destinationDirectory, string destinationFilename)
        {
            this.fileHeader = fileHeader;
            this.sourceDirectory = sourceDirectory;
            this.sourceFilename = sourceFilename;
            this.destinationDirectory = destinationDirectory;
            this.destinationFilename = destinationFilename;
        }

        /// <summary>
        /// The field initializer has already assigned a new GUID by this point, and the body
        /// overwrites it with the original's GUID.
        /// </summary>
        internal FileMetadata(FileMetadata fileMetadata)
            : this(fileMetadata.FileHeader, fileMetadata.SourceDirectory, fileMetadata.SourceFilename, fileMetadata.DestinationDirectory, fileMetadata.DestinationFilename)
        {
            this.fileCopyGuid = fileMetadata.FileCopyGuid;
        }
        #endregion
        #region Internal Properties
        // ReSharper disable UnusedMember.Local
        internal FileHeader FileHeader { get { return fileHeader; } }
        internal string SourceDirectory { get { return sourceDirectory;  } }
        internal string SourceFilename { get { return sourceFilename; } }
        internal string DestinationDirectory { get { return destinationDirectory; } }
        internal string DestinationFilename { get { return destinationFilename; } }
        /// <summary>
        /// A plain field with no synchronization, so callers on different threads must order their
        /// own access to it.
        /// </summary>
        internal bool EndOfFile { get { return endOfFile; } set { endOfFile = value; } }
        // ReSharper restore UnusedMember.Local
        internal string SourceFilenameFullPath
        {
            // Built from the source directory and name this copy reads, which the five-argument
            // constructor may set apart from the header's.
            get { return Path.Combine(sourceDirectory, sourceFilename); }
        }
        internal string DestinationFilenameFullPath
        {
            get { return Path.Combine(destinationDirectory, destinationFilename); }
        }
        internal Guid FileCopyGuid
        {
            get { return fileCopyGuid; }
        }
        #endregion

        /// <summary>
        /// This initializer runs for every constructor, so each instance gets a fresh GUID except
        /// where the copy constructor replaces it.
        /// </summary>
        private readonly Guid fileCopyGuid = Guid.NewGuid();
        private readonly FileHeader fileHeader;
        private readonly string sourceDirectory;
        private readonly string sourceFilename;
        private readonly string destinationDirectory;
        private readonly string destinationFilename;

        private bool endOfFile;
    }
}

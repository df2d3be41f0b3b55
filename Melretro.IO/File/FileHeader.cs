/*
 * Abstract serializable base that records where a file came from: machine, directory, name,
 * processing application and a partial-file flag. All of these are fixed by the constructor. Only
 * OriginalFileLength can change, and it stays 0 until something sets it.
 */
using System;
using System.IO;

namespace Melretro.IO.File
{
    /// <summary>
    /// Represents a custom, unique header on files.
    /// </summary>
    [Serializable]
    public abstract class FileHeader
    {
        #region Constructors
        /// <summary>
        /// Protected, so only derived types can build a header. No argument is checked for null or
        /// empty.
        /// </summary>
        protected FileHeader (string sourceMachineName, string sourceDirectory, string sourceFilename, string processingApplicationName, bool isPartialFile)
        {
            this.sourceMachineName = sourceMachineName;
            this.sourceDirectory = sourceDirectory;
            this.sourceFilename = sourceFilename;
            this.processingApplicationName = processingApplicationName;
            this.isPartialFile = isPartialFile;
        }
        #endregion
        #region Public Properties
        public string SourceMachineName { get { return sourceMachineName; } }
        public string SourceDirectory { get { return sourceDirectory; } }
        public string SourceFilename { get { return sourceFilename; } }
        public string SourceFilenameFullPath
        {
            // Recomputed on each call from the stored directory and name. Path.Combine throws if
            // either of them is null.
            get { return Path.Combine(sourceDirectory, sourceFilename); }
        }
        public string ProcessingApplicationName { get { return processingApplicationName; } }
        /// <summary>
        /// The only settable member; every other value is readonly once the object is constructed.
        /// </summary>
        public long OriginalFileLength { get { return originalFileLength; } set { originalFileLength = value; } }
        public bool IsPartialFile { get { return isPartialFile; } }
        #endregion

        private readonly string sourceMachineName;
        private readonly string sourceDirectory;
        private readonly string sourceFilename;
        private readonly string processingApplicationName;
        private readonly bool isPartialFile;
        private long originalFileLength;
    }
}

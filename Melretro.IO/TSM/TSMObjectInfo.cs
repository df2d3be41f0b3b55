/*
 * Holds a Struct64 object id plus path parts for an item: the abstract base keeps the id and a
 * directory, and the two sealed subclasses add a file name or a directory name. Each constructor
 * removes one leading Path.DirectorySeparatorChar from the string it stores, so the stored parts
 * never begin with a single separator.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Melretro.IO.TSM
{
    public abstract class TsmObjectInfo
    {
        private readonly Struct64 tsmObjectId;

        /// <summary>
        /// Gets the TSM object id.
        /// </summary>
        /// <value>The TSM object id.</value>
        public Struct64 TsmObjectId
        {
            get { return tsmObjectId; }
        }

        private readonly string directory;

        /// <summary>Gets the directory.</summary>
        /// <value>The directory.</value>
        public string Directory
        {
            get { return directory; }
        }

        /// <summary>
        /// Precondition: directory must not be null, because StartsWith is called on it and would
        /// throw NullReferenceException.
        /// </summary>
        protected TsmObjectInfo(Struct64 tsmObjectId, string directory)
        {
            this.tsmObjectId = tsmObjectId;
            // Only the first character is removed: on Windows "\data\logs" is stored as
            // "data\logs", while a value starting with two separators keeps one.
            if (directory.StartsWith(Path.DirectorySeparatorChar.ToString()))
                this.directory = directory.Remove(0, 1);
            else
                this.directory = directory;
        }
    }

    public sealed class TsmFileInfo : TsmObjectInfo
    {
        private readonly string filename;

        /// <summary>
        /// Gets the filename.
        /// </summary>
        /// <value>The filename.</value>
        public string Filename
        {
            get { return filename; }
        }

        public TsmFileInfo(Struct64 tsmObjectId, string directory, string filename)
            : base(tsmObjectId, directory)
        {
            // The filename is trimmed the same way as the base directory, so both stored parts
            // lack that leading separator.
            if (filename.StartsWith(Path.DirectorySeparatorChar.ToString()))
                this.filename = filename.Remove(0, 1);
            else
                this.filename = filename;
        }
    }

    public sealed class TsmDirectoryInfo : TsmObjectInfo
    {
        private readonly string directoryName;

        /// <summary>Gets the name of the directory.</summary>
        /// <value>The name of the directory.</value>
        public string DirectoryName
        {
            get { return directoryName; }
        }

        public TsmDirectoryInfo(Struct64 tsmObjectId, string directory, string directoryName)
            : base(tsmObjectId, directory)
        {
            // Same single-separator trim; directoryName must also be non-null.
            if (directoryName.StartsWith(Path.DirectorySeparatorChar.ToString()))
                this.directoryName = directoryName.Remove(0, 1);
            else
                this.directoryName = directoryName;
        }
    }
}

/*
 * Holds the results for one copied file. The GUID and original length are fixed when the object is
 * built, CopyTime and BytesWritten are set later inside the assembly, and speed and compression
 * ratio are worked out each time they are read.
 */
using System;

namespace Melretro.IO.File
{
    /// <summary>
    /// Provides access to various metrics associated with the copy of a single file which are accessible after a file copy operation has completed.
    /// </summary>
    public sealed class FileCopyStats
    {
        #region Internal Methods (Setters)
        public TimeSpan CopyTime { get; internal set; }
        public long BytesWritten { get; internal set; }
        #endregion

        #region Public Methods
        public double OriginalFileLengthInKB
        {
            // For example, 2048 bytes gives 2.0.
            get { return OriginalFileLength / (double)1024; }
        }

        public double CopySpeedInMBPerSec
        {
            get
            {
                // A zero copy time returns 0 instead of dividing by zero.
                if (CopyTime.Ticks == 0)
                {
                    return 0;
                }
                // Converts bytes to KB, divides by seconds, then converts to MB. For example,
                // 10,485,760 bytes in 2 s gives 10240 / 2 / 1024 = 5.
                return OriginalFileLengthInKB / CopyTime.TotalSeconds / 1024;
            }
        }

        public double CompressionRatioPercent
        {
            get 
            {
                // Zero written bytes counts as unfinished, so a copy that truly wrote nothing also
                // throws here.
                if (BytesWritten == 0)
                {
                    throw new MelretroIOException("File write has not completed!");
                }
                // For example, 400 written of 1000 gives 40. The result is above 100 when the
                // output is larger than the input, and it is infinity when OriginalFileLength is 0
                // and BytesWritten is not.
                return (BytesWritten / (double)OriginalFileLength) * 100; 
            }
        }

        #endregion
        public Guid FileCopyGuid { get; private set; }
        public long OriginalFileLength { get; private set; }

        internal FileCopyStats(Guid fileCopyGuid, long originalFileLength)
        {
            FileCopyGuid = fileCopyGuid;
            OriginalFileLength = originalFileLength;
        }
    }
}

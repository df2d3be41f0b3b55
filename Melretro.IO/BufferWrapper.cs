/*
 * Carries one block of a file copy: a byte array allocated once at its full size, plus the used
 * length, file metadata, offset in the source file and ordinal that describe the block, so the
 * same array can be refilled after Clear.
 */
using System;
using Melretro.IO.File;

namespace Melretro.IO
{
    internal sealed class BufferWrapper
    {
        private readonly byte[] buffer;
        internal BufferWrapper(int bufferLength)
        {
            buffer = new byte[bufferLength];
            length = bufferLength;
        }

        internal FileMetadata FileMetadata { get; set; }

        internal byte[] Buffer {
            get { return buffer; }
        }

        private int length;

        internal int Length 
        { 
            get { return length; }
            set { length = value; }
        }

        private long originalFileOffset;

        internal long OriginalFileOffset 
        { 
            get { return originalFileOffset; }
            set { originalFileOffset = value; }
        }

        private long ordinal;
        internal long Ordinal
        {
            get { return ordinal; }
            set { ordinal = value; }
        }

        /// <summary>
        /// OriginalFileOffset and the bytes already in the array are left as they are.
        /// </summary>
        internal void Clear()
        {
            FileMetadata = null;
            length = 0;
            ordinal = 0;
        }
    }
}

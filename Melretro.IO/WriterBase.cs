using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using Melretro.IO.File;
using Melretro.IO.Compression;

namespace Melretro.IO {
    // Manages the writing of all blocks from the FileCopier to the device.
    internal abstract class WriterBase : ThreadControl {
        private readonly int writeCacheSize;
        private readonly FileWriterQueue fileWriterQueue;
        private readonly BufferPool bufferPool;
        private byte[] writeCache;
        private MemoryStream writeCacheStream;
        private readonly CompressorMode compressorMode;
        private readonly BinaryFormatter binaryFormatter = new BinaryFormatter();

        protected int WriteCacheSize { get { return writeCacheSize; } }
        protected FileWriterQueue FileWriterQueue { get { return fileWriterQueue; } }
        protected byte[] WriteCache { get { return writeCache; } set { writeCache = value; } }
        protected MemoryStream WriteCacheStream { get { return writeCacheStream; } set { writeCacheStream = value; } }
        protected CompressorMode CompressorMode { get { return compressorMode; } }
        protected BinaryFormatter BinaryFormatter { get { return binaryFormatter; } }
        protected BufferPool BufferPool { get { return bufferPool; } }

        internal WriterBase(FileWriterQueue fileWriterQueue, BufferPool bufferPool, CompressorMode compressorMode, ThreadMonitor threadMonitor)
            : base(threadMonitor) {
            // Registers this writer as the monitor's FileWriter, which replaces any writer
            // registered earlier on the same monitor.
            threadMonitor.FileWriter = this;
            writeCacheSize = threadMonitor.FileCopierBufferSize;
            this.fileWriterQueue = fileWriterQueue;
            this.compressorMode = compressorMode;
            this.bufferPool = bufferPool;
        }

        internal abstract void Write();

        // Note: bytesPerSector = 0 during a backup, so this parameter has no meaning in that context.
        // During a restore, bytesPerSector will indicate whether we need to align the header to the specified size.
        protected void WriteFileHeader(FileHeader fileHeader, int bytesPerSector) {
            using (MemoryStream ms = new MemoryStream()) {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, fileHeader);

                // The cast is unchecked, so a header longer than int.MaxValue would wrap instead
                // of throwing.
                int fileHeaderLength = unchecked((int)ms.Position);
                byte[] alignedFileHeaderBuffer;

                // For restores whenever we're using non-buffered I/O, all writes have to be aligned to bytesPerSector.
                if (bytesPerSector > 0) {
                    
                    // Adjust the header if it isn't already aligned.  If it is, we need to write a full set of bytes.
                    int headerBytesOver = ((int)ms.Position) % bytesPerSector;
                    // Pads the length up to the next sector multiple. For example, a 1300-byte
                    // header with 512-byte sectors has 276 bytes over, so 236 are added to give
                    // 1536.
                    if (headerBytesOver > 0) {
                        fileHeaderLength += bytesPerSector - headerBytesOver;
                    }
                }

                // Serialize leaves the position at the end, so the stream must be rewound before
                // reading.
                ms.Seek(0, SeekOrigin.Begin);
                alignedFileHeaderBuffer = new byte[fileHeaderLength];
                // Read returns only the serialized bytes, so the padding at the end stays zero
                // from the array allocation.
                ms.Read(alignedFileHeaderBuffer, 0, fileHeaderLength);
                // WriteCacheStream must be assigned through its property before this call. The
                // padded header goes to the cache, not directly to the device.
                WriteCacheStream.Write(alignedFileHeaderBuffer, 0, alignedFileHeaderBuffer.Length);
            }
        }
    }
}

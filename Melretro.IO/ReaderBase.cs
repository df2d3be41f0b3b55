using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Melretro.IO.Compression;
using Melretro.IO.File;

namespace Melretro.IO {
    // Manages the reading of a file and enqueing of blocks to be compressed or written.
    //
    // Files are read and enqueued sequentially.  If the file(s) to be copied consists of more than 1
    // file range, after reading one range the Reader will read the next.

    internal abstract class ReaderBase {
        private readonly FileReaderQueue fileReaderQueue;
        private readonly BufferPool bufferPool;
        private FileHeader fileHeader;
        private readonly CompressorMode compressorMode;
        private readonly BinaryFormatter binaryFormatter = new BinaryFormatter();
        private readonly ThreadMonitor threadMonitor;
        private readonly int fileReadBufferSize;

        protected FileReaderQueue FileReaderQueue { get { return fileReaderQueue; } }
        protected BufferPool BufferPool { get { return bufferPool; } }
        protected FileHeader FileHeader { get { return fileHeader; } set { fileHeader = value; } }
        protected CompressorMode CompressorMode { get { return compressorMode; } }
        protected BinaryFormatter BinaryFormatter { get { return binaryFormatter; } }
        protected ThreadMonitor ThreadMonitor { get { return threadMonitor; } }
        protected int FileReadBufferSize { get { return fileReadBufferSize; } }

        internal ReaderBase(FileReaderQueue fileReaderQueue, BufferPool bufferPool, CompressorMode compressorMode, ThreadMonitor threadMonitor)
        {
            this.fileReaderQueue = fileReaderQueue;
            this.bufferPool = bufferPool;
            this.compressorMode = compressorMode;
            this.threadMonitor = threadMonitor;
            fileReadBufferSize = threadMonitor.FileCopierBufferSize;
        }

        internal abstract Guid Read(FileHeader newFileHeader, string destinationDirectory, string destinationFilename);

        internal abstract Guid Read(FileHeader newFileHeader, string destinationDirectory, string destinationFilename, string fileRanges);

        internal abstract Guid Read(string sourceDirectory, string sourceFilename, string destinationDirectory, string destinationFilename, string fileRangesString);

        private long bufferCounter;

        // Reads until count bytes are in the buffer or the stream ends: one Read may return fewer bytes before the end (a TSM
        // block boundary, a network stream), and EnqueueBuffer takes a short block as the end of the file.
        protected static int ReadBlock(Stream stream, byte[] buffer, int count) {
            int total = 0, read;
            while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
                total += read;
            return total;
        }

        // Lets a file header be read only as a FileHeader and the plain values it holds, so the stored bytes name no other type.
        protected sealed class FileHeaderBinder : SerializationBinder {
            public override Type BindToType(string assemblyName, string typeName) {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type != null && (typeof(FileHeader).IsAssignableFrom(type) || type.IsPrimitive || type.IsEnum || type == typeof(string)
                    || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(decimal)))
                    return type;
                throw new SerializationException(string.Format("A file header does not hold the type {0}.", typeName));
            }
        }

        // Reads an entire logical file in
        protected bool EnqueueBuffer(BufferWrapper bufferWrapper, int bytesRead) {
            // Configure and enqueue the buffer wrapper.
            bool eof = false;
            bufferWrapper.Length = bytesRead;
            bufferWrapper.Ordinal = bufferCounter++;
            
            // If bytesRead < FileCopierBufferSize, we're at the EOF.  Set eof to true so that reading can be stopped after reading
            // the next file range.  EndOfFile on the FileMetadata will be set to true on that file range.
            if (bytesRead < FileReadBufferSize) {
                bufferWrapper.FileMetadata.EndOfFile = true;
                eof = true;
                bufferCounter = 0;
            }

            fileReaderQueue.Enqueue(bufferWrapper);
            return eof;
        }

        // Reads a single file range: a portion of file that has been indicated explicitly for copy.
        protected bool ProcessFileRange(BufferWrapper bufferWrapper, bool lastFileRange, int bytesRead, ref long currentFileOffset, ref long currentFileReadLength) {
            // Configure and enqueue the buffer wrapper.
            bufferWrapper.OriginalFileOffset = currentFileOffset;
            bufferWrapper.Ordinal = bufferCounter++;

            // Whether or not we've read to the end of the file range.
            if (bytesRead >= currentFileReadLength) {
                bufferWrapper.Length = (int) currentFileReadLength;

                if (lastFileRange) {
                    bufferWrapper.FileMetadata.EndOfFile = true;
                    bufferCounter = 0;
                }

                fileReaderQueue.Enqueue(bufferWrapper);
                
                currentFileOffset = 0;
                currentFileReadLength = 0;
                
                return true;
            }

            // Note that we read less than the current file range.  We'll save that as our current file read length next iteration
            // to make sure that we don't read more than this file range next time.
            bufferWrapper.Length = bytesRead;

            fileReaderQueue.Enqueue(bufferWrapper);

            currentFileOffset += bytesRead;
            currentFileReadLength -= bytesRead;

            return false;
        }
    }
}

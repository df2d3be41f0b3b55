using System;
using System.IO;

namespace Melretro.IO.TSM_STP
{
    /// <summary>
    /// Cuts the first Length bytes of an input stream into chunks of at most bufferSize bytes for
    /// TSMSTPWriter. The input stream stays open: it belongs to the caller, who may send it again.
    /// </summary>
    public class FileWriterSTP
    {
        readonly Stream _input;
        readonly string _path;
        readonly long _length;
        byte[] _buffer;
        int _chunkLength;
        long _position;
        bool _inputEnded;

        public FileWriterSTP(int bufferSize, Stream input, string path, long length)
        {
            _buffer = new byte[bufferSize];
            _input = input;
            _path = path;
            _length = length;
        }

        public long Length { get { return _length; } }

        public string PathFile()
        {
            return _path;
        }

        /// <summary>
        /// False once Length bytes are read, or the input ended before that.
        /// </summary>
        public bool HasMoreBytes()
        {
            return !_inputEnded && _position < _length;
        }

        /// <summary>
        /// Reads the next chunk, filling it unless the input or Length ends first.
        /// </summary>
        public void Next()
        {
            int wanted = (int)Math.Min(_buffer.Length, _length - _position);
            _chunkLength = 0;
            while (_chunkLength < wanted)
            {
                int read = _input.Read(_buffer, _chunkLength, wanted - _chunkLength);
                if (read == 0)
                {
                    _inputEnded = true;
                    break;
                }
                _chunkLength += read;
            }
            _position += _chunkLength;
        }

        /// <summary>
        /// Exactly the bytes of the current chunk.
        /// </summary>
        public byte[] GetBytes()
        {
            byte[] chunk = new byte[_chunkLength];
            Buffer.BlockCopy(_buffer, 0, chunk, 0, _chunkLength);
            return chunk;
        }

        public void Close()
        {
            _buffer = null;
        }
    }
}

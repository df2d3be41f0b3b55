using System.IO;
using Melretro.IO.TSM;

namespace Melretro.IO.TSM_STP
{
    /// <summary>
    /// Copies a TSM object to an output stream, then closes the TSM read stream, which ends the get
    /// on the session.
    /// </summary>
    public class FileReaderSTP
    {
        readonly TsmReadStream _tsmReadStream;
        readonly Stream _output;
        readonly int _bufferSize;

        public FileReaderSTP(TsmReadStream tsmReadStream, Stream output, int bufferSize)
        {
            _tsmReadStream = tsmReadStream;
            _output = output;
            _bufferSize = bufferSize;
        }

        public void Read()
        {
            try
            {
                byte[] buffer = new byte[_bufferSize];
                int read;
                while ((read = _tsmReadStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    _output.Write(buffer, 0, read);
                }
            }
            finally
            {
                _tsmReadStream.Close();
            }
        }
    }
}

/*
 * Sends a local file to TSM. The constructor takes the destination path and length from the
 * FileWriterSTP input. ExecuteOperation opens a TsmWriteStream and copies the input chunk by
 * chunk. Its finally block clears the session's busy flag and calls Finish, which stops the loop
 * and closes both streams.
 */
using System;
using System.Text;
using Melretro.IO.TSM;
using System.Runtime.Remoting.Contexts;
namespace Melretro.IO.TSM_STP
{
    public class TSMSTPWriter : ITivoliOperation
    {
        string _destination;
        TsmWriteStream _TsmWriteStream;
        private readonly TsmSession _TsmSession;
        bool _isCompress;
        FileWriterSTP _input;
        bool _executeOperation;
        SendType _typeTsmObject;
        object mutex= new object();
        long _length;
        public TSMSTPWriter(FileWriterSTP input,
                                TsmSession _TsmSession,
                                bool isCompress,
                                string tsmObject)
        {
            this._TsmSession = _TsmSession;
            this._input = input;
            // The object is stored in TSM under the input file's own path.
            this._destination = _input.PathFile();
            this._isCompress = isCompress;
            this._executeOperation = true;
            // Enum.Parse throws for a name that SendType does not define.
            this._typeTsmObject = (SendType)Enum.Parse(typeof(SendType), tsmObject);
            this._length = _input.Length;
        }
        private void WriteToTsm(FileWriterSTP fileStp)
        {
            // The flag is checked before each chunk, so once Finish sets it to false, no further
            // chunk is written.
            while (fileStp.HasMoreBytes() && _executeOperation)
            {
                // Next moves to the next chunk before GetBytes returns it, and each returned
                // buffer is written in full.
                fileStp.Next();
                byte[] buffer = fileStp.GetBytes();
                _TsmWriteStream.Write(buffer, 0, buffer.Length);
            }
        }
        /// <summary>
        /// The TSM stream is null if its constructor threw, so it is checked before closing, while
        /// the input is always closed.
        /// </summary>
        public void Close()
        {
            // Close Stream Tsm
            if (_TsmWriteStream != null)
                _TsmWriteStream.Close();
            // Close Stream disk
            _input.Close();
        }
        public void ExecuteOperation()
        {
            try
            {
                if (_TsmWriteStream == null)
                {
                    Console.WriteLine(_length);
                    // The full length is given to TsmWriteStream before any bytes are written.
                    _TsmWriteStream = new TsmWriteStream(_TsmSession,
                                                         _destination,
                                                         _length,
                                                         _isCompress, _typeTsmObject);
                }               
                if (!_TsmSession.isDisposed && !_TsmSession._sessionLock.IsWriteLockHeld)
                {
                    _TsmSession.SessionInUse = true;
                    WriteToTsm(_input); //Write to Tsm
                }
                else
                {
                    throw new STPException(STPConstants.ERROR_SESSION_WAS_DISPOSED);
                }

            }
            catch (Exception e)
            {
                // Any failure, including the disposed-session error, comes out wrapped in a new
                // STPException.
                throw new STPException(e);
            }
            finally
            { // Close Stream sptTivMarwrite
                _TsmSession.SessionInUse = false;
                Finish();
            }
        }

        public void Finish()
        { // finish this operator
            _executeOperation = false;
            Close();
        }
    }
}

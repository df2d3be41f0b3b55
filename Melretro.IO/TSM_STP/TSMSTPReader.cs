/*
 * Reads a TSM object into memory and returns its bytes. GetStream builds a TsmReadStream for the
 * path and query type, and FileReaderSTP copies it into a MemoryStream. Every call runs under one
 * lock that all instances share, and it marks the session busy while reading.
 */
using System;
using System.Linq;
using System.IO;
using Melretro.IO.TSM;
namespace Melretro.IO.TSM_STP
{
    public class TSMSTPReader : ITivoliGetOperation
    {
        string _sourceTivoliPath;
        TsmSession _session;
        FileReaderSTP _fileReader;
        int _bufferSize;
        Stream _fileOut;
        bool _executeOperation;
        SPTTempCache _fileAccess;
        long _totalBytesRead;
        GetType _type;
        public long TotalBytesReaded { get { return _totalBytesRead; } }
        public Stream ContentRetrieve { get { return _fileOut; } }
        public TSMSTPReader(string sourceTivoliPath, TsmSession session, int bufferSize,string queryType)
        {
            this._sourceTivoliPath = sourceTivoliPath;
            this._session = session;
            this._bufferSize = bufferSize;
            this._executeOperation = true;
            // Enum.Parse throws for a query type name not defined in GetType, so an invalid type
            // fails at construction.
            this._type = (GetType)Enum.Parse(typeof(GetType), queryType);
        }
        /// <summary>
        /// Static, so GetStream calls on every reader instance run one at a time, even when they
        /// use different sessions.
        /// </summary>
        static object lockSave = new object();
        public byte [] GetStream()
        {
            MemoryStream resultStream = new MemoryStream();
            try
            {
                lock ( lockSave )
                {
                    TsmReadStream tsmObjectReadStream = new TsmReadStream(_session, _sourceTivoliPath,_type);
                    FileReaderSTP fileReaderObj = new FileReaderSTP(tsmObjectReadStream, resultStream, _bufferSize);
                    // Reading only starts if the session is not disposed and its write lock is not
                    // held; otherwise the call fails with the disposed-session error.
                    if( !_session.isDisposed && !_session._sessionLock.IsWriteLockHeld)
                    {
                        _session.SessionInUse = true;
                        fileReaderObj.Read();
                    }
                    else
                    {
                        throw new STPException(STPConstants.ERROR_SESSION_WAS_DISPOSED);
                    }
                }
                // ToArray copies the stream's contents, so the returned array stays valid after
                // the stream is closed in the finally block.
                return resultStream.ToArray();
            }
            catch (Exception exception)
            {
                // Any failure, including the STPException thrown above, comes out wrapped in a new
                // STPException.
                throw new STPException(exception);
            }
            finally
            {
                // This runs even when the session check failed, so SessionInUse is set to false
                // even if this call never set it to true.
                _session.SessionInUse = false;
                Finish();
                _fileReader = null;
                resultStream.Close();
            }
        }
        // Finish.only exectute when this operation end
        public void Finish()
        {            
            _executeOperation = false;
        }
        private void init()
        {
            _totalBytesRead = 0;
            try
            {
                _fileAccess = new SPTTempCache();
            }
            catch (Exception e)
            {
                throw new STPException(e);
            }
        }
        void ITivoliOperation.ExecuteOperation()
        {
            throw new NotSupportedException();
        }

    }
}

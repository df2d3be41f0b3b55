/*
 * Applies a retention event to one archived object. The constructor turns the event name into a
 * dsmEventType_t, and ExecuteOperation checks that the path exists, looks up the object's ID and
 * passes it to TsmHoldAndRelease.
 */
using System;
using Melretro.IO.TSM;
namespace Melretro.IO.TSM_STP
{
    public class TSMSTPHoldAndRelease : ITivoliOperation
    {
        TsmSession _session;
        string _pathArchiveObj;
        dsmEventType_t _eventType;
        public TSMSTPHoldAndRelease(TsmSession session, string pathArchiveObject , string eventRetentionType )
        {
            _session = session;
            _pathArchiveObj = pathArchiveObject;
            // Enum.Parse is case-sensitive and throws ArgumentException for a name outside
            // dsmEventType_t, so a bad event string fails here rather than in ExecuteOperation.
            _eventType = (dsmEventType_t)Enum.Parse(typeof(dsmEventType_t), eventRetentionType);
        }
        public void ExecuteOperation()
        {
            if (ArchiveObjectExists())
            {
                // TsmHoldAndRelease takes an array of IDs, so the one looked-up ID is wrapped in a
                // single-element array.
                Struct64[] arrayObjId = new Struct64[1];
                Helpers.GetArchiveObjectId(_session,_pathArchiveObj,out arrayObjId[0]);
                    try
                    {
                        TsmHoldAndRelease hold = new TsmHoldAndRelease(_session, arrayObjId, _eventType);
                        hold.RunHoldOrRelease();
                    }
                    catch ( STPException stpException)
                    {
                        throw new STPException(stpException.Message);
                    }
            }
            else
            {
                throw new STPException(string.Format(STPConstants.ERROR_ARCHIVE_INVALID_PATH, _pathArchiveObj));
            }
        }
        public void Finish()
        {
            
        }
        private bool ArchiveObjectExists()
        {
            return TsmHelper.ArchiveObjectExists(_session, _pathArchiveObj);
        }
    }
}

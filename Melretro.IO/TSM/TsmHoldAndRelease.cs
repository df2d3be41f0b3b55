/*
 * Sends one retention event, either a hold or a release, for a batch of object ids inside a native
 * transaction on the session's handle. The id array is pinned for the whole call so the native
 * side can read it through a raw address, and it is freed only after the transaction has ended.
 */
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
    /// <summary>
    /// Puts a retention event, a hold or its release, on archive objects by id, in one transaction.
    /// </summary>
    internal sealed class TsmHoldAndRelease
    {
        private readonly TsmSession tsmSession;
        private readonly Struct64[] objectIds;
        private readonly dsmEventType_t eventType;

        public TsmHoldAndRelease(TsmSession tsmSession, Struct64[] objectIds, dsmEventType_t eventType)
        {
            this.tsmSession = tsmSession;
            this.objectIds = objectIds;
            this.eventType = eventType;
        }

        /// <summary>
        /// Throws TsmRetentionException with the server's message when the event is refused.
        /// </summary>
        public void RunHoldOrRelease()
        {
            // Pinning stops the garbage collector from moving the array while objList.objId points
            // into it; without it, the native call could read moved or reused memory.
            GCHandle pinnedIds = GCHandle.Alloc(objectIds, GCHandleType.Pinned);
            try
            {
                tsmRetentionEventIn_t eventIn = new tsmRetentionEventIn_t
                {
                    stVersion = 1,
                    tsmHandle = tsmSession.TsmSessionHandle,
                    eventType = eventType,
                    objList = new tsmObjList_t { stVersion = 1, numObjId = (uint)objectIds.Length, objId = pinnedIds.AddrOfPinnedObject() }
                };
                tsmRetentionEventOut_t eventOut = new tsmRetentionEventOut_t { stVersion = 1 };

                NativeWrappers.BeginTransaction(tsmSession.TsmSessionHandle);
                try
                {
                    NativeWrappers.RetentionEvent(ref eventIn, ref eventOut);
                }
                finally
                {
                    // Running in finally ends the transaction begun above whether or not
                    // RetentionEvent throws, and the vote passed is always Commit.
                    NativeWrappers.EndTransaction(tsmSession.TsmSessionHandle, TsmOperation.Commit);
                }
            }
            finally
            {
                pinnedIds.Free();
            }
        }
    }
}

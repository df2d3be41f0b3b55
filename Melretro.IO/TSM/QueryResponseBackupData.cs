/*
 * Carries one backup object's record (name, copy group, id, state and insertion date) laid out for
 * marshalling to native memory; the constructor only copies its five arguments into the fields.
 */
namespace Melretro.IO.TSM
{
    using System;
    using System.Runtime.InteropServices;

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    internal struct QueryResponseBackupData
    {
        public ObjectName objName;     // Object name structure
        public uint copyGroup;        // Copy group ID
        public Struct64 objId;           // Unique ID for restoring
        public byte objState;       // Object state
        public TsmDate insDate;       // Insertion date

        public QueryResponseBackupData(ObjectName objName, uint copyGroup, Struct64 objId, byte objState, TsmDate insDate)
        {
            this.objName = objName;
            this.copyGroup = copyGroup;
            this.objId = objId;
            this.objState = objState;
            this.insDate = insDate;
        }
    }
}

/*
 * Overlays three delete records at offset zero, like a C union. Its size is that of the largest
 * member, and writing one member overwrites the bytes of the others.
 */
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
    [StructLayout(LayoutKind.Explicit, Pack = 8)]
    internal struct TsmDeleteInfo
    {
        [FieldOffset(0)]
        internal TsmDelBackup backupInfo;
        [FieldOffset(0)]
        internal TsmDelArchive archiveInfo;
        [FieldOffset(0)]
        internal TsmDelBackupId backupIDInfo;
    }
}

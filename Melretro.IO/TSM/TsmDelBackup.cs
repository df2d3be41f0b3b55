/*
 * Mirrors a native backup-delete record; objName is a raw pointer whose memory the caller must
 * keep valid.
 */
using System;
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    internal struct TsmDelBackup
    {
        internal UInt16 stVersion;
        internal IntPtr objName;
        internal UInt32 copyGroup;
    };
}

/*
 * Native record for deleting by object identifier: a version followed by an embedded Struct64
 * value.
 */
using System;
using System.Runtime.InteropServices;


namespace Melretro.IO.TSM
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct TsmDelBackupId
    {
        internal UInt16 stVersion;
        internal Struct64 objectId;
    }
}

/*
 * With no CharSet set, fsInfo marshals as 501 one-byte ANSI characters after a two-byte length.
 */
using System;
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct UnixFilespaceAttrib
    {
        private readonly UInt16 fsInfoLength;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 501)]
        private readonly String fsInfo;
    }
}

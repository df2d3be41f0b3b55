/*
 * Receives a server name and four version parts from native code; the strings are inline buffers,
 * not pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    internal struct TsmInitOut
    {
        internal UInt16 stVersion;
        internal Int16 userNameAuthorities;
        internal Int16 infoRC;
        /// <summary>
        /// 65 inline UTF-16 characters including the terminator, so at most 64 are read back.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
        internal String adsmServerName;
        internal UInt16 serverVer;
        internal UInt16 serverRel;
        internal UInt16 serverLev;
        internal UInt16 serverSubLev;
    }
}

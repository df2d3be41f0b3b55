/*
 * Native environment-setup record made of fixed-size inline UTF-16 buffers plus one pointer
 * string.
 */
using System;
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    internal struct TsmEnvSetup
    {
        internal UInt16 stVersion;
        /// <summary>
        /// ByValTStr with SizeConst 1280 embeds 1280 two-byte characters, terminator included, so
        /// longer values are cut to 1279.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1280)]
        internal String dsmiDir;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1280)]
        internal String dsmiConfig;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1280)]
        internal String dsmiLog;
        /// <summary>
        /// Without MarshalAs, this string is passed as a pointer to a separate wide string rather
        /// than inline.
        /// </summary>
        internal String argv;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        internal String logName;
        internal Int32 reserved1;
        internal Int32 reserved2;
    }
}

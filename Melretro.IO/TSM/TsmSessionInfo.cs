/*
 * Public shape of a native session-information record. Its fields are internal, so only this
 * assembly can read them. Every string is an inline UTF-16 buffer of fixed length, and the two
 * TsmDate values are embedded by value, so the marshalled size is fixed.
 */
using System;
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    public struct TsmSessionInfo
    {
        internal UInt16 stVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
        internal String serverHost;
        internal UInt16 serverPort;
        internal TsmDate serverDate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        internal String serverType;
        internal UInt16 serverVer;
        internal UInt16 serverRel;
        internal UInt16 serverLev;
        internal UInt16 serverSubLev;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
        internal String nodeType;
        /// <summary>
        /// With CharSet.Unicode, each char marshals as two bytes.
        /// </summary>
        internal char fsdelim;
        internal char hldelim;
        /// <summary>
        /// Three one-byte fields sit together; alignment may insert padding before the uint that
        /// follows.
        /// </summary>
        internal byte compression;
        internal byte archDel;
        internal byte backDel;
        internal uint maxBytesPerTxn;
        internal UInt16 maxObjPerTxn;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
        internal String id;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
        internal String owner;
        /// <summary>
        /// The largest buffer: 1280 characters, or 2560 bytes inline.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1280)]
        internal String confFile;
        internal byte opNoTrace;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        internal String domainName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        internal String policySetName;
        internal TsmDate polActDate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        internal String dfltMCName;
        internal UInt16 gpBackRetn;
        internal UInt16 gpArchRetn;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
        internal String adsmServerName;
        internal Int32 archiveRetentionProtection;
    }
}

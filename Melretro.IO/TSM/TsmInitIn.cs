/*
 * Input record passed to native code for initialisation. Every String field is sent as a pointer
 * to a UTF-16 copy.
 */
using System;
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    internal struct TsmInitIn
    {
        internal UInt16 stVersion;
        /// <summary>
        /// Raw pointer: whatever it addresses must stay allocated while native code reads it.
        /// </summary>
        internal IntPtr apiVersionExP;
        internal String clientNodeNameP;
        internal String clientOwnerNameP;
        internal String clientPasswordP;
        internal String userNameP;
        internal String userPasswordP;
        internal String applicationTypeP;
        internal String configfile;
        internal String options;
        internal String dirDelimiter;
        /// <summary>
        /// Each Int32 marshals as four bytes, and a null String field marshals as a null pointer.
        /// </summary>
        internal Int32 useUnicode;
        internal Int32 bCrossPlatform;
        internal Int32 bService;
        internal Int32 bEncryptKeyEnabled;
        internal String encryptionPasswordP;
        internal Int32 useTsmBuffers;
        internal byte numTsmBuffers;
    }
}

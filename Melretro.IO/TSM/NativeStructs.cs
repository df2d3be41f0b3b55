/*
 * Defines the enums and structures that the P/Invoke declarations in NativeMethods exchange with
 * the native library. The enums number their members from 1. Most structures begin with an
 * stVersion field, which callers set from the NativeMethods version constants before a call.
 * String fields are marshalled as pointers: wide where the structure declares CharSet.Unicode, and
 * ANSI where it declares no CharSet. Some structures nest others by value. QueryBackupData embeds
 * ObjectName and TsmDate inline, while ObjectAttributes and DataBlk carry 64-bit counts as
 * Struct64 halves.
 */
namespace Melretro.IO.TSM
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Implicit numbering continues from 1: Backup is 1, Archive 2, Other 3.
    /// </summary>
    internal enum SendType
    {
        Backup = 1,
        Archive,
        Other
    }

    /// <summary>
    /// Selects the delete form; DeleteObject uses BackupId, value 3, together with
    /// TsmDeleteInfo.backupIDInfo.
    /// </summary>
    internal enum TsmDeleteType
    {
        Archive = 1,
        Backup,
        BackupId
    }

    internal enum GetType
    {
        Backup = 1,
        Archive,
        SpaceMan,
        Other
    }

    internal enum QueryType
    {
        Backup = 1,
        Archive,
        SpaceMan,
        Other
    }

    #region"Session / Environment Setup"

        /// <summary>
        /// SetupEnvironment fills only stVersion and dsmiConfig; the other strings stay null and
        /// reach the library as null pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
        public struct TsmEnvSetup
        {
            public int stVersion;
            public string dsmiDir;
            public string dsmiConfig;
            public string dsmiLog;
            public string webFile;
            public string eventLoggingFile;
            public int eventLogging;
        }

        /// <summary>
        /// Filled by TsmQueryApiVersionEx and passed pinned through TsmInitIn.apiVersionExP. All
        /// fields are int, so the Ansi setting has no effect.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Ansi)]
        public struct TsmApiVersion
        {
            public int stVersion;
            public int version;
            public int release;
            public int level;
            public int subLevel;
            public int unicode;
        }

        /// <summary>
        /// Strings marshal as wide-character pointers. A field left null reaches the library as a
        /// null pointer, which is how StartSession leaves optional login values out.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
        public struct TsmInitIn
        {
            public int stVersion;
            /// <summary>
            /// Address of a pinned TsmApiVersion, which must stay valid for the whole TsmInitEx
            /// call; StartSession frees its GCHandle only after the call.
            /// </summary>
            public IntPtr apiVersionExP;
            public string configFileP;
            public string optionFileP;
            public string connectionFileP;
            public string applicationTypeP;
            public string configfile;
            public string options;
            
            public string userNameP;
            public string userPasswordP;
            public string clientNodeNameP;
            public string clientPasswordP;
            public string localNodeNameP;

            /// <summary>
            /// Short flags holding 1 or 0; StartSession sets useUnicode to 1 first and to 0 on its
            /// retry.
            /// </summary>
            public short bEncryptKeyEnabled;
            public short useTsmBuffers;
            public short useUnicode;

            public int credType;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
        public struct TsmInitOut
        {
            public int stVersion;
            public string serverName;
            public string serverType;
            public uint serverVer;
            public uint serverRel;
            public uint serverLev;
            public uint serverSubLev;
            public uint serverPlt;
            public string serverHost;
            public uint serverPort;
            public string nodeName;
            public string ownerName;
            public string pswdChgExp;
            public int bfreq;
            public int bfcnt;
            public int bflag;
            public int serverID;
        }

        /// <summary>
        /// Filled by TsmQuerySessInfo after stVersion is set to SessionInfoVersion; EndSession
        /// prints its server fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
        internal struct TsmSessionInfo
        {
            public int stVersion;
            public uint serverVer;
            public uint serverRel;
            public uint serverLev;
            public uint serverSubLev;
            public uint serverPlt;
            public string serverHost;
            public uint serverPort;
            public string nodeName;
            public uint compress_sessInfo;
            public byte serverType;
            public string adsmServerName;
            public short useUnicode;
        }

    #endregion

    #region"Transactions"

        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
        public struct RegFSData
        {
            public int stVersion;
            public string fsname;
            public string fstype;
            /// <summary>
            /// Embedded by value, so the date fields sit inline inside RegFSData.
            /// </summary>
            public TsmDate fsDate;
            public string objectInfoP;
        }

        /// <summary>
        /// ConvertTsmDate maps each field one to one onto a DateTime component, so a zeroed value
        /// with month 0 cannot form a DateTime.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct TsmDate
        {
            public uint year;
            public ushort month;
            public ushort day;
            public ushort hour;
            public ushort minute;
            public ushort second;
        }

        /// <summary>
        /// No CharSet is declared, so the strings go as ANSI pointers; BindManagementClassToObject
        /// sends empty strings for all three names.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct ManagementClassBindingKey
        {
            public int stVersion;
            public string mcName;
            public string backup_copy_dest;
            public string archive_copy_dest;
            public ushort data_format;
        }

    #endregion
    #region Send Object

        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
        public struct TsmDelBackupId
        {
            public int stVersion;
            public Struct64 objectId;
        }

        /// <summary>
        /// Unlike TsmDelBackupId, this structure declares no Pack, so default packing applies.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public struct TsmDelArchiveId
        {
            public int stVersion;
            public Struct64 objectId;
        }

        /// <summary>
        /// No CharSet is declared, so fs, hl and ll are ANSI string pointers and dirDelimiter is
        /// marshalled as a single byte.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct ObjectName
        {
            public string fs;
            public string hl;
            public string ll;
            public byte objType;
            public char dirDelimiter;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
        public struct ObjectAttributes
        {
            public int stVersion;
            public string owner;
            /// <summary>
            /// CreateObjectAttributes fills this from a long split into two 32-bit halves.
            /// </summary>
            public Struct64 sizeEstimate;
            public int objCompressed;
            public short objInfoLength;
            /// <summary>
            /// objInfoLength gives the number of bytes at objInfo; CreateObjectAttributes sets the
            /// length to 0.
            /// </summary>
            public IntPtr objInfo;
            public string mcNameP;
        }

        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
        public struct DataBlk
        {
            public int stVersion;
            public Struct64 numBytes;
            /// <summary>
            /// Points at a buffer the library reads or writes through, so the buffer must stay
            /// valid for the whole call that uses this block.
            /// </summary>
            public IntPtr bufferPtr;
            public string targetFileName;
            public byte compressType;
            public byte bufferLength;
            public int sessID;
            public uint bFNSpecified;
            public uint numCopied;
            public Struct64 orgNumBytes;
            public byte numBytesHi;
        }

        /// <summary>
        /// Holds a 64-bit value as two 32-bit halves; for 2^32 + 5, lo is 5 and hi is 1.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct Struct64
        {
            public uint lo;
            public uint hi;
        }

    #endregion

    #region Query

        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
        public struct QueryBackupData
        {
            public int stVersion;
            /// <summary>
            /// Embeds ObjectName inline, so its ANSI string pointers sit inside an otherwise
            /// Unicode structure.
            /// </summary>
            public ObjectName objName;
            public byte objState;
            public byte insDateFlag;
            public TsmDate insDateLowerBound;
            public TsmDate insDateUpperBound;
            public byte expDateFlag;
            public TsmDate expDateLowerBound;
            public TsmDate expDateUpperBound;
            public IntPtr objInfoMatchingPattern;
            public int objInfoLen;
        }

    #endregion

    #region Delete Object

        /// <summary>
        /// Explicit layout with the member at offset 0 forms a union. Only the backup-id member is
        /// declared, so the size equals that of TsmDelBackupId.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
        public struct TsmDeleteInfo
        {
            [FieldOffset(0)]
            public TsmDelBackupId backupIDInfo;
        }

    #endregion

    #region Get Object

        /// <summary>
        /// objId points to numObjId Struct64 ids, which must stay in valid memory during
        /// TsmBeginGetData.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
        public struct GetList
        {
            public int stVersion;
            public uint numObjId;
            public IntPtr objId;
            public int partialObjFlag;
        }

        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct Filetimestruct
        {
            public int lo;
            public int hi;
        }

    #endregion
}

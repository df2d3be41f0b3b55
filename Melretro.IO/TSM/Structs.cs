using System;
using System.Runtime.InteropServices;
namespace Melretro.IO.TSM
{
    /// <summary>
    /// Field order must match the native layout because the struct is marshalled sequentially.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ReservedInfo_t
    {
        public byte reserved1;
        public Struct64 reserved2;
    }
    public struct ArchiveOrBackupSize
    {
        public Struct64 objectId;
        public Struct64 sizeObject;
    }


 
    //compare with "ObjectNameTSM_t"
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode), Serializable]
    public struct ObjectNameTSM
    {
        /// <summary>
        /// Sizes include one character for the terminator, so fs and hl hold at most 1024
        /// characters and ll at most 256.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1025)]
        public string fs;  /* (dsChar_t) file space name */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1025)]
        public string hl;  /* (dsChar_t) high-level name */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
        public string ll;  /* (dsChar_t) low-level name */
        /// <summary>
        /// Holds the raw native object type code.
        /// </summary>
        public byte objType;         /* (uchar_t) object type      */
    } ;
    //compare witj "qryRespArchiveData_t"
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode), Serializable]
    public struct QryRespArchiveData
    {
        public ushort stVersion;                 /* structure version ID */
        public ObjectNameTSM objName;  /* dsmObjName structure for this
                                          object */
        public uint copyGroup;     /* copy group for archives */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        public string mcName;      /* management class for archives */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
        public string owner;/*Struct64 owner [DSM_MAX_ACL_ENTRY_LENGTH + 1]*/       /* only filespaces and NetWare objects */
        public Struct64 objId;    /* object ID */
        public Struct64 reserved;    /* reserved */
        public byte mediaClass;    /* media class of object */
        /* if the WINNT_UCS2 compilation
         * flag is set, use:
         *   stToWChar objInfo[DSM_MAX_OBJINFO_LENGTH]; */
        public TsmDate insDate;     /* date object was stored */
        public TsmDate expDate;     /* expiration date or blank */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string descr;
        /* archives */
        public ushort objInfolen;
        /// <summary>
        /// The native side fills a fixed 255 bytes; objInfolen tells how many of them are valid.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255, ArraySubType = UnmanagedType.U1)]
        public byte[]   objInfo;    /* object information */
        /* if the WINNT_UCS2 compilation
         * flag is set, use:
         *   stToWChar descr[DSM_MAX_DESCR_LENGTH + 1];                     */
        public Struct160 restoreOrderExt;  /* restore order for selective restore */
        public Struct64 sizeEstimate;          /* estimated size of object */
        /// <summary>
        /// Native codes are read as raw bytes, so only the values listed in these comments are
        /// defined.
        /// </summary>
        public byte compressType;     /* 0=none, 1=client, 2=library */
        public byte retentionInitiated; /* 0=command, 1=copy group, 2=event */
        /// <summary>
        /// Nonzero when the object is under a retention hold.
        /// </summary>
        public byte objHeld;
        public byte encryptionType;
        public int clientDeduplicated;
    };
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    internal struct QueryArchiveData
    {
        internal ushort stVersion;   /* structure version ID */
        /// <summary>
        /// Pointer to a native ObjectNameTSM that the caller must allocate and keep alive for the
        /// call.
        /// </summary>
        internal IntPtr objName;
        /// <summary>
        /// Strings here marshal as pointers to native UTF-16 text, not as inline buffers.
        /// </summary>
        internal string owner;             /* (dsChar_t *) object owner */
        internal TsmDate insDateLowerBound;      /* (dsmDate) insert date - lower bound */
        internal TsmDate insDateUpperBound;      /* (dsmDate) insert date - upper bound */
        internal TsmDate expDateLowerBound;      /* (dsmDate) expiration date - lower bound */
        internal TsmDate expDateUpperBound;      /* (dsmDate) expiration date - upper bound */
        internal string descr;             /* (dsChar_t *) description for archives */
        /* END: STRUCTURE dsmQueryArchiveData_t */
    } ;
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct DosFilespaceAttribute
    {
        /// <summary>
        /// A char marshals as one ANSI byte because this struct sets no CharSet.
        /// </summary>
        public char driveLetter;      /* (uchar_t) drive letter */
        public ushort fsInfoLength;    /* (ushort) length of device, dir path, fs name */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 500)]
        public string fsInfo; /* (dsChar_t) device type,dir path, fs name */
      
    };
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct UnixFilespaceAttribute
    {
        public ushort fsInfoLength;    /* (ushort) length of device, dir path, fs name */
        /* The size of this field must be <= DSM_MAX_FSINFO_LENGTH */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 500)]
        public string fsInfo; /* (dsChar_t) device type,dir path, fs name */
    };
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct FilespaceAttributesTSM
    {
        /// <summary>
        /// Field order must stay as shown for sequential marshalling, even though the NetWare field
        /// reuses the Unix layout.
        /// </summary>
        public UnixFilespaceAttribute netwareFSAAttr;
        /* NetWare file space only */
        public UnixFilespaceAttribute unixFSAttr;
        public DosFilespaceAttribute dosFSAttr;
    };
    /// <summary>
    /// Backup and archive flags share the same bit values, so a value alone does not say which kind
    /// of update it is.
    /// </summary>
    public enum SendTypeUpdate
    {
        DSM_BACKUPD_OWNER = 0x0001,   /* update backup object owner */
        DSM_BACKUPD_OBJINFO = 0x0002,   /* update backup object information */
        DSM_BACKUPD_MC = 0x0004, /* update management class */
        DSM_ARCHUPD_OWNER = 0x0001,    /* update archive object owner */
        DSM_ARCHUPD_OBJINFO = 0x0002,    /* update archive object information */
        DSM_ARCHUPD_DESCR = 0x0004,       /* update archive object description */
    };
    /// <summary>
    /// Ordinal values 0, 1 and 2 are passed to native code, so members must not be reordered.
    /// </summary>
    public enum dsmEventType_t
    {
        eventRetentionActivate, /* Activate Retention */
        eventHoldObj,           /* Hold an object     */
        eventReleaseObj         /* Release an object  */
    } ;
    /// <summary>
    /// Has no StructLayout attribute, so it uses the default sequential layout for structs.
    /// </summary>
    public struct tsmObjList_t
    {
        internal ushort stVersion;  /* structure version ID */
        /// <summary>
        /// Must equal the number of IDs that objId points to.
        /// </summary>
        internal uint numObjId;  /* number of objects to process */
        internal IntPtr objId;      /* a pointer to an array of objIds; 
								 * note that this pointer is defined in
								 * different ways for different platforms */
    } ;
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct tsmRetentionEventIn_t
    {
        public ushort stVersion;    /* structure version ID */
        /// <summary>
        /// Session handle the event is issued on.
        /// </summary>
        public uint tsmHandle;
        public dsmEventType_t eventType;
        public tsmObjList_t objList;
    } ;

    /// <summary>
    /// Output block that carries only a version number.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct tsmRetentionEventOut_t
    {
        public ushort stVersion;    /* structure version ID */
    } ;

}

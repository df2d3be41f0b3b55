using System;
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   using TSMQUERYRESPBACKUP = QryRespBackupData;
   using uchar = System.Byte;

   /// <summary>
   /// QryRespBackupData struct contains information about a TSM object.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
   [System.Serializable]
   public struct QryRespBackupData
   {
      // The version of this stucture. This parameter must be sDefaultStructureCodeVersion
      public ushort stVersion;

      // The name of the TSM object.
      public ObjectName objName;

      // The numeric identifier (ID) of the copy group of this object.
      public UInt32 copyGroup;

      // The name of the management class to which this object is bound.
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1 + 30)]
      public string mcName;

      // Name of the TSM client node that owns this object.
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1 + 64)]
      public string owner;

      // The ID of this object.
      public Struct64 objId;

      /// <summary>
      /// Reserved slot, kept so the fields after it stay at their native offsets.
      /// </summary>
      public Struct64 reserved;

      // Indicates the type of media class the object is on, whether on tape or disk.
      public uchar mediaClass;

      // State of the object being query
      public uchar objState;

      // The date and time the object was inserted in the server database.
      public TsmDate insDate;

      // The date and time the object will expire.
      public TsmDate expDate;

      // The length of information returned with the objInfo parameter
      public ushort objInfolen;

      /// <summary>
      /// Fixed inline block of 500 bytes, of which only the first objInfolen are meaningful. When
      /// marshaled to native code, the array must have exactly 500 elements.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 500, ArraySubType = UnmanagedType.U1)]
      public uchar[] objInfo;

      // The byte position of this object in a sequence of objects.
      public Struct160 restoreOrderExt;

      /// <summary>
      /// Estimated object size as two 32-bit halves.
      /// </summary>
      public Struct64 sizeEstimate;

      // The object ID of the base partial object.
      public Struct64 baseObjId;

      // The size, in bytes, of the base partial object.
      public ushort baseObjInfolen;

      // Base object information from the server.
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 500, ArraySubType = UnmanagedType.U1)]
      public uchar[] baseObjInfo;

      // The byte position of the base partial object.
      public Struct160 baseRestoreOrder;

      // The filespace ID of the object.
      public UInt32 fsID;

      /// <summary>
      /// Single byte, matching the native field width.
      /// </summary>
      public uchar compressType;

      /// <summary>
      /// Native boolean held as a 4-byte int; nonzero means true.
      /// </summary>
      public int isGroupLeader;

      public int isOpenGroup;

      /// <summary>
      /// Reserved fields keep the native layout and are not interpreted here.
      /// </summary>
      public uchar reserved1;

      public int reserved2;

      public ushort reserved3;

      /// <summary>
      /// Pointer-sized, so the struct's size differs between 32-bit and 64-bit processes.
      /// </summary>
      public IntPtr reserved4;
   }
}

using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   using TSMQUERYRESPFS = QueryResponseFilespaceData;

   /// <summary>
   /// QueryResponseFilespaceData structure is used to provide file space information.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
   internal struct QueryResponseFilespaceData
   {
      // The version of this stucture. This parameter must be sDefaultStructureCodeVersion
      internal ushort stVersion;

      // The name of the file space.
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1 + 1024)]
      internal string fsName;

      // Specifies the file system type.
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1 + 32)]
      internal string fsType;

      // Indicates the amount of space that is occupied by the file space in Tivoli Storage Manager server storage.
      internal Struct64 occupancy;

      // The total capacity, in kilobytes, of the file space.
      internal Struct64 capacity;

      // If the client is connected to a Tivoli Storage Manager Version 5.3 or later server, this field is reserved;
      // otherwise, this is a union of structures that specify operating system info about the file space
      // In other cases, the Tivoli Storage Manager Server is at version 5.2.x or earlier.
      internal FilespaceAttributes fsAttr;

      // The start date and time of the last incremental backup of the file space.
      internal TsmDate backStartDate;

      // The completion date and time of the last incremental backup of the file space.
      internal TsmDate backCompleteDate;

      // Reserved.
      internal TsmDate reserved1;

      // Specifies whether to use true Unicode data.
      internal int bIsUnicode;

      // This paramter is reserved.
      internal uint fsID;
   }
}

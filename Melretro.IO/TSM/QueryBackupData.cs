using System;
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   // Note: This structure has been deprecated in favor of QryInfo and QryRespBackupData.
   using TSMQUERYBACKUP = QueryBackupData;
   using TSMBOOL = System.Int32;
   using uchar = System.Byte;

   /// <summary>
   /// Note: QueryBackupData struct has been deprecated in favor of QryInfo and QryRespBackupData.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
   internal struct QueryBackupData
   {
      // The version of this stucture. This parameter must be sDefaultStructureCodeVersion
      internal ushort stVersion;

      // Object name.
      internal IntPtr objName;

      // Client node name of the object owner
      internal string owner;

      // State of the object being query
      internal uchar objState;

      // The server can use the pitDate and pitTime fields when your request includes the A 
      // option (archives), the timeorder=F option (direction is forward), and the dirsonly 
      // option (directories only). 
      //
      // The pitDate and pitTime fields are set to 0 on return from the server when the  
      // dirsonly option is enabled.
      //
      // Note: TSM 7.1 DEPRECATED. This parameter is no longer used.
      internal TsmDate pitDate;
   }
}

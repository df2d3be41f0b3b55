using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   using TSMQUERYFS = QueryFilespaceData;

   /// <summary>
    /// DsmQueryFSData is used to store the information associated with a select type of Query from a query 
    /// type, namely, DSM_QUERY_FS.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
   internal struct QueryFilespaceData
   {
      // The version of this stucture. This parameter must be sDefaultStructureCodeVersion
      internal ushort stVersion;

      // char filespace name.
      // Filespace name that Tivoli Storage Manager uses to identify information about the file system.
      internal string fsName;
   }
}

namespace Melretro.IO.TSM
{
   using System.Runtime.InteropServices;

   /// <summary>
    /// DsmDelArchiveIn struct is used to specify an archive object to delete and its object ID.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 8)]
   internal struct TsmDelArchive
   {
      // The version of this stucture. This parameter must be sDefaultStructureCodeVersion
      internal ushort stVersion;

      // Object ID of the object.
      internal Struct64 objectId;
   }
}

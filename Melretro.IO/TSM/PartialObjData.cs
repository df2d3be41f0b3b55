using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   using TSMPARTIALOBJDATA = PartialObjData;

   /// <summary>
   /// PartialObjData struct specifies that an object should only be partially retrieved.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 8)]
   internal struct PartialObjData
   {
      // The version of this structure.  Should be sDefaultStructureCodeVersion.
      internal ushort stVersion;

      // Specifies the starting offset of the byte range that specifies which parts of the object to retrieve.
      internal Struct64 partialObjOffset;

      // Specifies the length of the byte range that specifies which parts of the object to retrieve.
      internal Struct64 partialObjLength;
   }
}

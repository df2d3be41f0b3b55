using System;
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   using DsmGetList = GetList;

   /// <summary>
   /// The GetList structure is used to return values from TSM.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
   internal struct GetList
   {
      // Version number for this structure. Set this value to sDefaultStructureCodeVersion.
      internal ushort stVersion;

      //Indicates the number of TSM Objects contained in the objId array.
      internal UInt32 numObjId;

      // Pointer to a TSM Structure DsmObjIdT.
      internal IntPtr objId;

      // Pointer to a TSM Structure DsmPartialObjDataT.
      internal IntPtr partialObjData;
   }
}

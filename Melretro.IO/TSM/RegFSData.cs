using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   using TSMREGFS = RegFSData;

   /// <summary>
   /// RegFSData is used to pass information about registering a file space to TSM using dsmRegisterFS.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
   internal struct RegFSData
   {
      // The version of this stucture. This parameter must be sDefaultStructureCodeVersion
      internal ushort stVersion;

      // The name of the file space.
      internal string fsName;

      // The type of the file space.
      internal string fsType;

      // The amount of space that is occupied by the file space on the server, in kilobytes.
      internal Struct64 occupancy;

      // The total capacity of the file system.
      internal Struct64 capacity;

      // Unused
      internal FilespaceAttributes fsAttr;
   }
}

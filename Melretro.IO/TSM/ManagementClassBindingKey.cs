using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   using TSMMCBINDKEY = ManagementClassBindingKey;

   /// <summary>
   /// ManagementClassBindingKey represents a structure that defines the attributes associated with a 
   /// management class or copy group.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
   internal struct ManagementClassBindingKey
   {
      // Specifies the version number of this structure. Set this value to sDefaultStructureCodeVersion.
      internal ushort stVersion;

      // Specifies the name of the management class with which this copy group is associated.
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1 + 30)]
      internal string mcName;

      // Specifies whether a backup copy group exists for the associated management class. A backup copy
      // group exists if isBackupCGP is true and isDefaultMC is false.
      internal int backup_cg_exists;

      // Specifies whether an archive copy group exists for the associated management class. An archive copy
      // group exists if isArchiveCGP is true and isDefaultMC is false.
      internal int archive_cg_exists;

      // Indicates the destination of the backup data for the associated managment class. If there is no
      // associated backup copy group, the destination is TSMMCBKEYdef so that the data will be managed
      // by the default management class and its copy groups.
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1 + 30)]
      internal string backup_copy_dest;

      // Indicates the destination for the archive data for the associated management class. If there is no
      // associated archive copy group, the destination is TSMMCBKEYdef so that the data will be managed
      // by the default management class and its copy groups.
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1 + 30)]
      internal string archive_copy_dest;
   }
}

using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   using TSMDOSFSATTR = DosFilespaceAttrib;
   using char_t = System.Char;

   /// <summary>
   /// DosFilespaceAttrib provides information about file systems that are Microsoft Windows file systems.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 8)]
   internal struct DosFilespaceAttrib
   {
      // Specifies the drive letter that is the DOS equivalent of the Windows file system.
      internal char_t driveLetter;

      // Specifies the length, in bytes, of the fsInfo parameter.
      internal ushort fsInfoLength;

      // Attributes of the file space the DOS client uses for file space identification and restore purposes.
      // The length of this area should not exceed 500 bytes. This parameter contains no data assigned to it 
      // when you define a file system.
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 500 + 1)]
      internal string fsInfo;
   }

   /// <summary>
   /// Union: all three members start at offset 0 and overlay each other. Writing one overwrites the
   /// others, and only the member for the client's operating system is meaningful. The struct is as
   /// large as its largest member. NetWare reuses the UNIX attribute type.
   /// </summary>
   [StructLayout(LayoutKind.Explicit, Pack = 8)]
   internal struct FilespaceAttributes
   {
      /// <summary>
      /// Defines the filespace attributes for the NetWare client node.
      /// </summary>
      [FieldOffset(0)]
      internal UnixFilespaceAttrib netwareFSAAttr;
      /// <summary>
      /// Defines the filespace attributes for the UNIX and Macintosh operating systems.
      /// </summary>
      [FieldOffset(0)]
      internal UnixFilespaceAttrib unixFSAttr;
      /// <summary>
      /// Defines the filespace attributes for the Windows operating systems.
      /// </summary>
      [FieldOffset(0)]
      internal DosFilespaceAttrib dosFSAttr;
   }
}

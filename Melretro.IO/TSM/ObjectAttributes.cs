using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   using TSMOBJECTATTRIB = ObjectAttributes;
   using TSMBOOL = System.Int32;
   using TSMBYTE = System.Byte;

   /// <summary>
   /// The ObjectAttribute structure is used to set backup and archive object attributes with the Tivoli 
   /// Storage Manager API.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
   internal struct ObjectAttributes
   {
      /// <summary>
      /// Specifies the version number of this structure. Set this value to sDefaultStructureCodeVersion.
      /// </summary>
      internal ushort stVersion;

      /// <summary>
      /// Specifies the node name of the Tivoli Storage Manager user who owns the data. A null-terminated Unicode string.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1 + 64)]
      internal string owner;

      /// <summary>
      /// Indicates the estimated size, in bytes, of the object being sent to the server. Use this field if you
      /// or the user know the estimated byte size of the object. This field defaults to 0 if you do not
      /// specify a value.
      /// </summary>
      internal Struct64 sizeEstimate;

      /// <summary>
      /// Indicates whether or not the object is compressed.
      /// </summary>
      internal TSMBOOL objCompressed;

      /// <summary>
      /// Specifies the length of the objInfo parameter.
      /// </summary>
      internal ushort objInfoLength;

      /// <summary>
      /// Information about the object. This information is stored on the Tivoli Storage Manager server.
      /// </summary>
      internal string objInfo;

      /// <summary>
      /// Specifies the name of the management class.
      /// </summary>
      internal string mcNameP;

      /// <summary>
      /// Specifies the forcing compression option.
      /// </summary>
      internal OverwriteType compress1;

      /// <summary>
      /// Specifies the byte encryption option.
      /// </summary>
      internal OverwriteType compress2;
   }
}

using System;
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   /// <summary>
   /// Data Blk is used in the TSM API function dsmSendObj to transfer the data from the client to Tivoli Storage Manager.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 8)]
   internal struct DataBlk
   {
      // The version of this structure. Currently this must be set to 1
      internal ushort stVersion;

      // The maximum number of bytes the API can store into the buffer pointed to by the bufferPtr parameter.
      internal UInt32 bufferLen;

      // The number of bytes assigned to the data buffer. When the amount of data returned by the
      // API fills the buffer, the numBytes field contains the size of the buffer. If the amount of data fits
      // within the buffer, the numBytes field contains the amount of bytes in the field.
      internal UInt32 numBytes;

      // Used to point to the data buffer where the data is transferred.
      internal IntPtr bufferPtr;

      // This field is deprecated and is not supported.
      internal UInt32 numBytesCompressed;
   }
}

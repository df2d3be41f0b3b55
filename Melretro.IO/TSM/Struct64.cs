/*
 * Holds a 64-bit value as two unsigned 32-bit fields, hi then lo.
 */
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   using TSMUINT32 = System.UInt32;

   [StructLayout(LayoutKind.Sequential, Pack = 8)]
   [System.Serializable]
   public struct Struct64
   {
      public TSMUINT32 hi;
      public TSMUINT32 lo;
   }
}

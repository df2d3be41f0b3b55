/*
 * Holds a 160-bit value as five unsigned 32-bit fields, marshalled sequentially in declared order.
 */
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   using TSMUINT32 = System.UInt32;

   [StructLayout(LayoutKind.Sequential, Pack = 8)]
   [System.Serializable]
   public struct Struct160
   {
      public TSMUINT32 top;
      public TSMUINT32 hi_hi;
      public TSMUINT32 hi_lo;
      public TSMUINT32 lo_hi;
      public TSMUINT32 lo_lo;
   }
}

/*
 * Date and time laid out sequentially for marshalling, with a 16-bit year and single-byte
 * remaining parts.
 */
using System;
using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   [StructLayout(LayoutKind.Sequential, Pack = 8)]
   [System.Serializable]
   public struct TsmDate
   {
      public UInt16 year;
      public Byte month;
      public Byte day;

      public Byte hour;
      public Byte minute;
      public Byte second;
   }
}

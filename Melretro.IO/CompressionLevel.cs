namespace Melretro.IO
{
   /// <summary>
   /// The compression level to be used.
   /// </summary>
   public enum CompressionLevel : byte
   {
      /// <summary>
      /// None and NoCompression share 0, so they are equal and ToString may return either name.
      /// </summary>
      None = 0,
      NoCompression = 0,
      NRV = 1,

      /// <summary>
      /// Compression output is compatible with versions up to 8.2
      /// </summary>
      SQLsafeInternal_8_2_Obsolete = 2,

      SQLsafeInternal_8_2 = 100,

      SQLsafeInternal_13_3 = 101,

      SQLsafeInternal_8_12 = 102, 
   }
}

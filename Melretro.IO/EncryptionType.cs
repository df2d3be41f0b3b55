namespace Melretro.IO
{
   /// <summary>
   /// The .NET encryption algorithms.
   /// </summary>
   public enum EncryptionType
   {
      /// <summary>
      /// Values are explicit and not ordered by strength. AES_256_CAPI is 5 while AES_128_CAPI is
      /// 1, so compare by name, not magnitude.
      /// </summary>
      None = 0,

      /// <summary>
      /// CryptoAPI AES-128
      /// </summary>
      AES_128_CAPI = 1,

      /// <summary>
      /// CryptoAPI RC2-40
      /// </summary>
      RC2_40_CAPI = 2,

      /// <summary>
      /// CryptoAPI DES-56 
      /// </summary>
      DES_56_CAPI = 3,

      /// <summary>
      /// CryptoAPI TripleDES
      /// </summary>
      TripleDES_CAPI = 4,

      /// <summary>
      /// CryptoAPI AES-256
      /// </summary>
      AES_256_CAPI = 5
   }
}

namespace Melretro.IO.TSM
{
   /// <summary>
   /// Enumerated type to determine whether or not to use compression or byte encryption for TSM operations,
   /// </summary>
   [System.Serializable]
   public enum OverwriteType
   {
      /// <summary>
      /// Specifies that the Tivoli Storage Manager client ignores the object-level compression or byte encryption options.
      /// </summary>
      Ignore,

      /// <summary>
      /// Specifies that Tivoli Storage Manager compresses or encrypts the object.
      /// </summary>
      Yes,

      /// <summary>
      /// Specifies that Tivoli Storage Manager does not compress or encrypt the object.
      /// </summary>
      No
   }
}

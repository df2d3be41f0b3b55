namespace Melretro.IO
{
   /// <summary>
   /// The direction of the TSM operation.
   /// </summary>
   public enum TsmDirection
   {
      /// <summary>
      /// The operation is a writing operation.
      /// </summary>
      Write,

      /// <summary>
      /// The operation is a reading operation.
      /// </summary>
      Read
   };
}

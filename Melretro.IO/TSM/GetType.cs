namespace Melretro.IO.TSM
{
   /// <summary>
   /// The type of the get operation, either a backup or an archive.
   /// </summary>
   public enum GetType
   {
      /// <summary>
      /// The get operation is a backup.
      /// </summary>
      Backup,

      /// <summary>
      /// The get operation is an archive.
      /// </summary>
      Archive
   }
}

namespace Melretro.IO
{
   /// <summary>
   /// Interface that manages the backup sets for a session.
   /// </summary>
   public interface IBackupSetInfo
   {
      /// <summary>
      /// Gets the name of the backup set directory.
      /// </summary>
      string BackupSetDirectoryName { get; }

      /// <summary>
      /// Gets the backup set directory.
      /// </summary>
      string BackupSetDirectory { get; }
   }
}

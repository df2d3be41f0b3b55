namespace Melretro.IO.TSM
{
   /// <summary>
   /// The send type.
   /// </summary>
   public enum SendType
   {
      /// <summary>
      /// The send type is backup.
      /// </summary>
      Backup,

      /// <summary>
      /// The send type is archive.
      /// </summary>
      Archive,

      /// <summary>
      /// The send type is backup operation wait for mount.
      /// </summary>
      BackupMountWait,

      /// <summary>
      /// The send operation is archive operation wait for mount.
      /// </summary>
      ArchiveMountWait
   }
}

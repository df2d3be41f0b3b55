namespace Melretro.IO
{
   /// <summary>
   /// Specifies the device to use when storing a backup.
   /// </summary>
   public enum StorageDevice
   {
      /// <summary>
      /// No explicit values, so Disk is 0 and is the enum's default value.
      /// </summary>
      Disk,
      TSM,
      Azure,
      Amazon
   }
}

namespace Melretro.IO.TSM
{
   /// <summary>
   /// objType of an object name: the values of NativeMethods.TsmObjectFile and TsmObjectDirectory.
   /// </summary>
   public enum TsmObjectType : byte
   {
      File = 1,

      Directory = 2
   }
}

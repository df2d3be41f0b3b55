namespace Melretro.IO.TSM
{
   /// <summary>
   /// Vote bytes passed straight to NativeWrappers.EndTransaction.
   /// </summary>
   public static class TsmOperation
   {
      public const byte Commit = (byte)EndVote.Commit;
   }
}

namespace Melretro.IO.TSM
{
   /// <summary>
   /// Vote passed to TsmEndTxn: only a commit keeps what the transaction sent or deleted.
   /// </summary>
   public enum EndVote : byte
   {
      Commit = 1,

      Abort = 2
   }
}

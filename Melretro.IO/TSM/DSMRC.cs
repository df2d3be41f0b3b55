namespace Melretro.IO.TSM
{
   /// <summary>
   /// Return codes of the query and get calls that are not errors.
   /// </summary>
   public enum DSMRC : short
   {
      // Nothing matched the query.
      DSM_RC_NO_MATCH = 2,

      // Finished: the last response or the rest of the data has been returned.
      DSM_RC_MORE_DATA = 121,

      // One more response or block was returned and more follow.
      DSM_RC_QUERY_MORE_DATA = 2200
   }
}

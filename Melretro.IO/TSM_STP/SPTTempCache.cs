namespace Melretro.IO.TSM_STP
{
    /// <summary>
    /// Temporary cache of a read; the reader only creates it.
    /// </summary>
    public class SPTTempCache
    {
    }
}

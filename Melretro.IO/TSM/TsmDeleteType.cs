/*
 * Selects among three delete kinds; the values default to 0, 1 and 2.
 */
namespace Melretro.IO.TSM
{
    public enum TsmDeleteType
    {
        Archive,
        Backup,
        BackupId
    }
}

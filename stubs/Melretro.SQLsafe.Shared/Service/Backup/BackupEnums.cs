// Stand-in for Melretro.SQLsafe.Shared, another product's shared assembly that can't be had here:
// only the members that Melretro.IO.Helpers names.
namespace Melretro.SQLsafe.Shared.Service.Backup
{
    public enum CompressionLevel
    {
        NoCompression,
        NRV,
        SQLsafeInternal_8_2,
        SQLsafeInternal_8_12,
        SQLsafeInternal_13_3
    }

    public enum EncryptionType
    {
        None,
        AES_128_CAPI,
        AES_256_CAPI,
        DES_56_CAPI,
        RC2_40_CAPI,
        TripleDES_CAPI
    }
}

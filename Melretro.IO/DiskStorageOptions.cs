/*
 * Storage options for the Disk device; it adds no settings of its own.
 */
using System;

namespace Melretro.IO
{
    [Serializable]
    public sealed class DiskStorageOptions : StorageOptions
    {
        public DiskStorageOptions()
            : base(StorageDevice.Disk)
        {
        }
    }
}

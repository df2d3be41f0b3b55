/*
 * Serializable base for storage settings: it holds the device type fixed at construction, tells
 * whether that type is Amazon or Azure, and, through the KnownType attribute, lists
 * DiskStorageOptions and TsmStorageOptions so data contract serialization accepts those derived
 * types.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melretro.IO.TSM;

namespace Melretro.IO
{
    /// <summary>
    /// Base class for the serializable options of a storage device.
    /// </summary>
    [Serializable]
    [KnownType("GetServiceModelKnownTypes")]
    public class StorageOptions
    {
        #region Properties (1)

        public StorageDevice StorageType
        {
            get { return storageType; }
        }

        #endregion Properties

        /// <summary>
        /// Found by name from the KnownType attribute, so renaming it breaks that lookup.
        /// </summary>
        private static IEnumerable<Type> GetServiceModelKnownTypes()
        {
            return new[]
            {
                typeof(DiskStorageOptions),
                typeof(TsmStorageOptions)
            };
        }

        readonly StorageDevice storageType;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="StorageOptions" /> class.
        /// </summary>
        /// <param name="storageType">Type of the storage.</param>
        protected StorageOptions(StorageDevice storageType)
        {
            this.storageType = storageType;
        }

        /// <summary>
        /// Throws NotSupportedException unless a derived type overrides it.
        /// </summary>
        public virtual string GetConnectionString(string templateFormat) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The base text is the directory passed in, or an empty string by default.
        /// </summary>
        public virtual string GetStorageOptionsDisplayText(string backupSetDirectory = "")
        {
            return backupSetDirectory;
        }

        public bool IsCloudStorage
        {
            get
            {
                return storageType == StorageDevice.Amazon || storageType == StorageDevice.Azure;
            }
        }
    }
}

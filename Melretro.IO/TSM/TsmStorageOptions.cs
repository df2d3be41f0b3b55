using System;
using System.Globalization;
using System.IO;

namespace Melretro.IO.TSM
{
    /// <summary>
    /// A derived class for TSM
    /// </summary>
    [Serializable]
    public sealed class TsmStorageOptions : StorageOptions
    {
        /// <summary>
        /// Gets the client node.
        /// </summary>
        /// <value>The client node.</value>
        public string ClientNode => clientNode;

        /// <summary>
        /// Gets or sets the TSM admin username.
        /// </summary>
        /// <value>The TSM admin username.</value>
        public string TsmAdminUser
        {
            get { return _tsmAdminUser; }
            set { _tsmAdminUser = value; }
        }

        /// <summary>
        /// Gets or sets the TSM admin password.
        /// </summary>
        /// <value>The TSM admin password.</value>
        public string TsmAdminPassword
        {
            get { return _tsmAdminPassword; }
            set { _tsmAdminPassword = value; }
        }

        /// <summary>
        /// Gets or sets the tsm client options file path.
        /// </summary>
        /// <value>
        /// The path to the TSM client options file (dsm.opt/dsm.sys).
        /// </value>
        public string TsmClientOptionsFilePath
        {
            get { return tsmClientOptionsFilePath; }
            set { tsmClientOptionsFilePath = value; }
        }


        /// <summary>
        /// The node is fixed at construction. The other settings can be changed afterwards.
        /// </summary>
        private readonly string clientNode;
        private string _tsmAdminUser;
        private string _tsmAdminPassword;
        private string tsmClientOptionsFilePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="TsmStorageOptions" /> class.
        /// </summary>
        /// <param name="clientNode">The client node.</param>
        public TsmStorageOptions(string clientNode) : base(StorageDevice.TSM)
        {
            // Admin credentials start as null and are set only through their properties after
            // construction.
            this.clientNode = clientNode;
            TsmAdminUser = null;
            TsmAdminPassword = null;
        }

        /// <summary>
        /// Returns the display text of the storage.
        /// </summary>
        /// <param name="backupSetDirectory">The backup set directory.</param>
        public override string GetStorageOptionsDisplayText(string backupSetDirectory)
        {
            // When the backup set directory is just the separator character, an empty string is
            // shown in its place. For example, "\" on Windows gives "TSM Target Node: NODE1; ".
            return string.Format(CultureInfo.CurrentCulture, "TSM Target Node: {0}; {1}",
                ClientNode,
                backupSetDirectory != Path.DirectorySeparatorChar.ToString()
                    ? backupSetDirectory
                    : string.Empty);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Melretro.IO.TSM
{
    /// <summary>
    /// The process-wide TSM API environment, set up on first use and cleaned up at process exit, and
    /// the persistent sessions handed out under it.
    /// </summary>
    public sealed class TsmEnvironment
    {
        private static readonly object sync = new object();
        private static TsmEnvironment instance;

        private readonly Dictionary<string, TsmSession> persistentSessions = new Dictionary<string, TsmSession>();
        private readonly string clientOptionsFilePath;

        private TsmEnvironment()
        {
            clientOptionsFilePath = ReadRegistryClientOptionsFilePath()
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TSMConstants.DefaultTsmClientOptionsFilename);
            NativeUtilities.ValidateAPILibrary();
            NativeUtilities.SetupEnvironment(clientOptionsFilePath);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => CleanUp();
        }

        public static TsmEnvironment Instance
        {
            get
            {
                lock (sync)
                {
                    return instance ?? (instance = new TsmEnvironment());
                }
            }
        }

        /// <summary>
        /// The client options file (dsm.opt) in the folder that the TSM backup client's registry key
        /// names, else beside the program.
        /// </summary>
        public string CurrentRegistryClientOptionsFilePath
        {
            get { return clientOptionsFilePath; }
        }

        /// <summary>
        /// One open session for each node, user and password, until it is closed.
        /// </summary>
        public TsmSession GetPersistentTsmSession(TsmStorageOptions tsmOptions)
        {
            string key = string.Join("\n", tsmOptions.ClientNode, tsmOptions.TsmAdminUser, tsmOptions.TsmAdminPassword);
            lock (persistentSessions)
            {
                TsmSession session;
                if (!persistentSessions.TryGetValue(key, out session) || session.CallDispose)
                {
                    session = new TsmSession(tsmOptions, true);
                    persistentSessions[key] = session;
                }
                return session;
            }
        }

        private void CleanUp()
        {
            lock (persistentSessions)
            {
                foreach (TsmSession session in persistentSessions.Values)
                    session.Close();
                persistentSessions.Clear();
            }
            NativeUtilities.CleanupEnvironment();
        }

        private static string ReadRegistryClientOptionsFilePath()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TSMConstants.RegistryKeyTsmBackupClient))
            {
                string directory = key == null ? null : key.GetValue(TSMConstants.RegistryKeyClientOptionsPath) as string;
                return directory == null ? null : Path.Combine(directory, TSMConstants.DefaultTsmClientOptionsFilename);
            }
        }
    }
}

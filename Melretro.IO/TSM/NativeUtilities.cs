/*
 * Wraps the native API for the rest of the program. It holds the API level the application
 * presents, checks the loaded library against a minimum level, and sets up and cleans up the
 * environment. It also opens and closes sessions, builds object names and attributes, and deletes
 * a backed-up object by id. StartSession pins the stored API level and calls TsmInitEx through
 * NativeWrappers with login values and an option string built from a Hashtable of TSMOption keys.
 * It then queries session info for the returned handle. Object names are bound to a management
 * class as they are built, and a delete runs inside a transaction ended with a commit vote.
 */
namespace Melretro.IO.TSM
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    public static class NativeUtilities
    {
        /// <summary>
        /// Starts from the constants set in the static constructor and is overwritten by
        /// ValidateAPILibrary, so StartSession sends whichever of the two is current.
        /// </summary>
        internal static TsmApiVersion appApiVersion;

        /// <summary>
        /// Returns a copy, since TsmApiVersion is a value type.
        /// </summary>
        internal static TsmApiVersion ApplicationApiVersion
        {
            get { return appApiVersion; }
        }

        static NativeUtilities()
        {
            // The 1 stored in unicode is TsmMultiThread's value, reused here as a plain flag.
            appApiVersion.stVersion = 4;
            appApiVersion.version = NativeMethods.TsmApiVersion;
            appApiVersion.release = NativeMethods.TsmApiRelease;
            appApiVersion.level = NativeMethods.TsmApiLevel;
            appApiVersion.subLevel = NativeMethods.TsmApiSublevel;
            appApiVersion.unicode = NativeMethods.TsmMultiThread;
        }

        /// <summary>
        /// Helper method to abstract calling the native call and manage some details
        /// </summary>
        internal static void ValidateAPILibrary()
        {
            // Runs silently: the version is printed only when silent is false, while the 52200
            // check always applies.
            ValidateAPILibrary(true);
        }

        private static void ValidateAPILibrary(bool silent)
        {
            TsmApiVersion version = new TsmApiVersion();
            NativeWrappers.QueryAPIVersionEx(ref version);
            int apiVersion = (10000 * version.version) + (1000 * version.release) + (100 * version.level) + version.subLevel;
            if (!silent)
            {
                Console.WriteLine(string.Format("TSM Library Version {0}, Release {1}, Level {2}.{3} (Unicode: {4})", version.version, version.release, version.level, version.subLevel, version.unicode == 1 ? "Yes" : "No"));
            }
            if (apiVersion < 52200)
            {
                throw new TsmVersionException(TSMConstants.TsmLibraryVersionMismatch);
            }
            // copy information
            appApiVersion = version;
            // The library's values replace the defaults, but unicode is forced to 1 whatever the
            // library reported.
            appApiVersion.unicode = 1;
        }

        /// <summary>
        /// Sets up the environment
        /// </summary>
        /// <param name="tsmOptionsFullPath"></param>
        internal static void SetupEnvironment(string tsmOptionsFullPath)
        {
            TsmEnvSetup envSetup = new TsmEnvSetup();
            envSetup.stVersion = NativeMethods.EnvSetUpVersion;
            // OpenOrCreate creates an empty file when none exists, and an unopenable path throws
            // before any native setup. The stream is closed at once, and only the path is passed
            // on in dsmiConfig.
            using (FileStream stream = File.Open(tsmOptionsFullPath, FileMode.OpenOrCreate))
            {
                envSetup.dsmiConfig = tsmOptionsFullPath;
            }
            NativeWrappers.SetUpEnvironment(NativeMethods.TsmMultiThread, envSetup);
        }

        /// <summary>
        /// Cleanups the environement.
        /// </summary>
        internal static void CleanupEnvironment()
        {
            NativeWrappers.CleanUpEnvironment(NativeMethods.TsmMultiThread);
        }

        /// <summary>
        /// Function will query the server for the specified return code, terminate the session
        /// and return the error message.
        /// </summary>
        /// <param name="returnCode"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        internal static string GetErrorMessageKill(short returnCode, uint handle)
        {
            // The capacity of 256 bounds how much message text the native call can write.
            StringBuilder builderMessage = new StringBuilder(256);
            // The return code of TsmRCMsg is not checked, so if the call writes nothing an empty
            // string comes back. The message is fetched before TsmTerminate ends the session.
            NativeMethods.TsmRCMsg(handle, returnCode, builderMessage);
            NativeMethods.TsmTerminate(handle);
            return builderMessage.ToString();
        }

        /// <summary>
        /// Function will query the server for the specified return code and return the error message.
        /// </summary>
        /// <param name="returnCode"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        internal static string GetErrorMessageNoKill(short returnCode, uint handle)
        {
            // Unlike GetErrorMessageKill, this leaves the session open, so the handle stays
            // usable.
            StringBuilder builderMessage = new StringBuilder(256);
            NativeMethods.TsmRCMsg(handle, returnCode, builderMessage);
            return builderMessage.ToString();
        }

        public static TsmSessionHandle StartSession(Hashtable options)
        {
            uint tsmHandle = 0; // Stores the session ID returned by TsmInit.        
            TsmInitIn tsmInitIn = new TsmInitIn();
            TsmInitOut tsmInitOut = new TsmInitOut();

            // GCHandle.Alloc boxes the copy returned by ApplicationApiVersion and pins it.
            // apiVersionExP therefore stays a fixed address across both InitSession attempts,
            // until the finally block frees it.
            GCHandle gcHandle = GCHandle.Alloc(ApplicationApiVersion, GCHandleType.Pinned);
            try
            {
                tsmInitIn.stVersion = NativeMethods.InitExInVersion;
                tsmInitIn.apiVersionExP = gcHandle.AddrOfPinnedObject();
                tsmInitIn.applicationTypeP = TSMConstants.ApplicationType;
                // useUnicode starts at 1, while encryption keys and library buffers start off at
                // 0.
                tsmInitIn.useUnicode = NativeMethods.TsmMultiThread;
                tsmInitIn.bEncryptKeyEnabled = NativeMethods.TsmSingleThread;
                tsmInitIn.useTsmBuffers = NativeMethods.TsmSingleThread;

                // The node name is set only when its password is also present; a node without a
                // password, or a password without a node, is ignored. A value that is not a string
                // becomes null through as.
                if (options[TSMOption.ClientNode] != null && options[TSMOption.ClientOwnerPassword] != null)
                {
                    tsmInitIn.clientNodeNameP = options[TSMOption.ClientNode] as string;
                    tsmInitIn.clientPasswordP = options[TSMOption.ClientOwnerPassword] as string;
                }

                if (options[TSMOption.TsmAdminUser] != null)
                {
                    tsmInitIn.userNameP = options[TSMOption.TsmAdminUser] as string;
                }
                if (options[TSMOption.TsmAdminPassword] != null)
                {
                    tsmInitIn.userPasswordP = options[TSMOption.TsmAdminPassword] as string;
                }

                StringBuilder tsmOptions = new StringBuilder();
                // A client node, user name or user password selects prompt mode; with none of
                // them, generate is used. Example: AsNodeName "n1" and TcpPort 1500 with no
                // credentials give "-passwordaccess=generate -asnode=n1 -tcpport=1500 ".
                if (!string.IsNullOrEmpty(tsmInitIn.clientNodeNameP) || !string.IsNullOrEmpty(tsmInitIn.userPasswordP) || !string.IsNullOrEmpty(tsmInitIn.userNameP))
                {
                    tsmOptions.Append("-passwordaccess=prompt ");
                }
                else
                {
                    tsmOptions.Append("-passwordaccess=generate ");
                }

                if (options[TSMOption.AsNodeName] != null)
                {
                    tsmOptions.AppendFormat("-asnode={0} ", options[TSMOption.AsNodeName]);
                }

                if (options[TSMOption.TcpServerAddress] != null)
                {
                    tsmOptions.AppendFormat("-tcpserveraddress={0} ", options[TSMOption.TcpServerAddress]);
                }

                if (options[TSMOption.TcpPort] != null)
                {
                    // AppendFormat formats the value itself, so a port stored as a number works as
                    // well as one stored as a string.
                    tsmOptions.AppendFormat("-tcpport={0} ", options[TSMOption.TcpPort]);
                }

                if (options[TSMOption.ConfigFile] != null)
                {
                    tsmInitIn.configfile = options[TSMOption.ConfigFile] as string;
                }

                if (tsmOptions.Length > 0)
                {
                    tsmInitIn.options = tsmOptions.ToString();
                }

                try
                {
                    NativeWrappers.InitSession(ref tsmHandle, ref tsmInitIn, ref tsmInitOut);
                }
                catch (TsmSessionInitException e)
                {
                    // A message containing "RC137" is rethrown unchanged. Any other init failure
                    // is retried once with useUnicode 0, and a second failure propagates after the
                    // finally block frees the pin.
                    if (e.Message.Contains("RC137"))
                    {
                        throw;
                    }
                    Console.WriteLine("NativeUtilities.StartSession: TsmSessionInitException. Retrying as with TsmUseUnicode = " + 0 + ".  Exception message: " + e.Message);
                    tsmInitIn.useUnicode = 0;
                    NativeWrappers.InitSession(ref tsmHandle, ref tsmInitIn, ref tsmInitOut);
                }
            }
            finally
            {
                gcHandle.Free();
            }
            // Reached only after InitSession succeeds, with tsmHandle holding the new session.
            TsmSessionInfo sessionInfo = new TsmSessionInfo();
            sessionInfo.stVersion = NativeMethods.SessionInfoVersion;
            NativeWrappers.QuerySessionInfo(tsmHandle, ref sessionInfo);
            return new TsmSessionHandle(tsmHandle, sessionInfo);
        }

        public static void EndSession(TsmSessionHandle sessionHandle)
        {
            // Info is read before Close and printed after it. In the format, {0} prints the
            // handle's ToString and {8} the server name.
            TsmSessionInfo sessionInfo = sessionHandle.Info;
            sessionHandle.Close();
            Console.WriteLine(string.Format("Closed TSM session #{0} on TSM Server \"{8}\" Version {1}, Release {2}, Level {3}.{4} on {5}:{6} ({7}).", sessionHandle, sessionInfo.serverVer, sessionInfo.serverRel, sessionInfo.serverLev, sessionInfo.serverSubLev, sessionInfo.serverHost, sessionInfo.serverPort, sessionInfo.serverType, sessionInfo.adsmServerName));
        }

        public static DateTime ConvertTsmDate(TsmDate tsmDate)
        {
            // DateTime throws ArgumentOutOfRangeException for out-of-range fields, such as a zero
            // month or day from an unset TsmDate.
            return new DateTime(tsmDate.year, tsmDate.month, tsmDate.day, tsmDate.hour, tsmDate.minute, tsmDate.second);
        }

        /// <summary>
        /// Base function to create an ObjectName that will be passed to each of the other methods.
        /// </summary>
        /// <param name="tsmSessionHandle"></param>
        /// <param name="high"></param>
        /// <param name="low"></param>
        /// <param name="tsmObjectType"></param>
        /// <returns></returns>
        internal static ObjectName CreateObjectName(TsmSessionHandle tsmSessionHandle, string high, string low, byte tsmObjectType)
        {
            // Each level gets a leading separator if it lacks one; on Windows "data" becomes
            // "\data" while "\file" stays as it is. A null high or low throws at StartsWith.
            string systemSeperator = Path.DirectorySeparatorChar.ToString();
            if (!high.StartsWith(systemSeperator))
                high = high.Insert(0, systemSeperator);

            if (!low.StartsWith(systemSeperator))
                low = low.Insert(0, systemSeperator);

            ObjectName objName = new ObjectName
                                     {
                                         fs = TSMConstants.FilespaceName,
                                         hl = high,
                                         ll = low,
                                         objType = tsmObjectType,
                                         dirDelimiter = Path.DirectorySeparatorChar
                                     };

            // ObjectName is a struct passed by value, so the bind call works on a copy and the
            // returned objName is the one built above.
            BindManagementClassToObject(tsmSessionHandle, objName);

            return objName;
        }

        internal static ObjectAttributes CreateObjectAttributes(Hashtable tsmConfigOptions, string objectInfo, long sizeEstimate, bool isCompressed)
        {
            // A zero estimate becomes 1000, which gives lo 1000 and hi 0.
            if (sizeEstimate == 0)
                sizeEstimate = 1000;

            // The uint casts keep the low and high 32 bits; 4294967301, which is 2^32 + 5, splits
            // into lo 5 and hi 1.
            uint lo = (uint)((sizeEstimate << 32) >> 32);
            uint hi = (uint)(sizeEstimate >> 32);

            // A missing ManagementClass option becomes an empty string rather than null, and a
            // non-string value becomes null through as.
            ObjectAttributes objAttr = new ObjectAttributes
                                           {
                                               stVersion = NativeMethods.ObjectAttributeVersion,
                                               owner = null,
                                               sizeEstimate = new Struct64 { lo = lo, hi = hi },
                                               objCompressed = isCompressed ? 1 : 0,
                                               objInfoLength = 0,
                                               objInfo = null,
                                               mcNameP = (tsmConfigOptions[TSMOption.ManagementClass] == null) ? "" : tsmConfigOptions[TSMOption.ManagementClass] as string
                                           };

            return objAttr;
        }

        private static void BindManagementClassToObject(TsmSessionHandle tsmSessionHandle, ObjectName objectName)
        {
            ManagementClassBindingKey bindManagementClassKey = new ManagementClassBindingKey
                                                                   {
                                                                       stVersion = NativeMethods.ManagementClassBindKeyVersion,
                                                                       archive_copy_dest = "",
                                                                       backup_copy_dest = "",
                                                                       mcName = ""
                                                                   };
            // The key passed by ref is a local, so whatever the call writes into it is dropped
            // when this method returns.
            NativeWrappers.BindManagementClass(tsmSessionHandle, ref objectName, SendType.Backup, ref bindManagementClassKey);
        }

        public static void DeleteObject(TsmSessionHandle tsmSessionHandle, string high, string low, byte tsmObjectType)
        {
            TsmDeleteInfo deleteInfo = new TsmDeleteInfo();
            TsmDelBackupId backupIdInfo = new TsmDelBackupId();
            // The id is looked up before the transaction opens, so a failed lookup leaves no
            // transaction to end.
            Struct64 objectID = QueryTsm.GetObjectID(tsmSessionHandle, high, low, tsmObjectType);

            backupIdInfo.stVersion = NativeMethods.DelBackupIdVersion;
            backupIdInfo.objectId = objectID;
            deleteInfo.backupIDInfo = backupIdInfo;

            NativeWrappers.BeginTransaction(tsmSessionHandle);
            try
            {
                NativeWrappers.DeleteObject(tsmSessionHandle, TsmDeleteType.BackupId, deleteInfo);
            }
            finally
            {
                // The commit vote is sent from finally, so it goes out even when the delete call
                // throws.
                NativeWrappers.EndTransaction(tsmSessionHandle, NativeMethods.TsmVoteCommit);
            }
        }
    }
}

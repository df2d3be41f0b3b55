/*
 * Declares the P/Invoke entry points of the native tsmapi64.dll library, along with the integer
 * constants passed to them or compared with their results. Those constants cover return codes, the
 * requested API level, length limits, object types, transaction votes and the stVersion value each
 * request structure must carry. Most calls take the uint session handle that TsmInitEx fills in,
 * and every call except TsmQueryApiVersionEx returns a short code. NativeUtilities.DeleteObject
 * shows the transaction pattern: TsmDeleteObj runs between TsmBeginTxn and TsmEndTxn. The class
 * only holds declarations, and its private constructor keeps it from being created.
 */
namespace Melretro.IO.TSM
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;

    public sealed class NativeMethods
    {
        /// <summary>
        /// Return codes compared with the short results of the calls; TsmRcOk and TsmRcSuccessful
        /// share the value 0.
        /// </summary>
        internal const int TsmRcOk = 0;
        internal const int TsmRcSuccessful = 0;
        internal const int TsmRcFinished = 0x79;
        internal const int TsmRcFilespaceAlreadyRegistered = 0x80e;
        internal const int TsmRcMoreData = 0x898;

        /// <summary>
        /// The version, release, level and sublevel the application asks for. The NativeUtilities
        /// static constructor copies them into the TsmApiVersion that StartSession passes to
        /// TsmInitEx, until ValidateAPILibrary replaces them with the library's own values.
        /// </summary>
        internal const int TsmApiVersion = 5;
        internal const int TsmApiRelease = 2;
        internal const int TsmApiLevel = 2;
        internal const int TsmApiSublevel = 0;

        internal const int TsmQueryNoResults = 2;
        /// <summary>
        /// Length limits as named. The shown structures marshal strings as pointers rather than
        /// fixed-size arrays, so marshalling itself does not enforce these limits.
        /// </summary>
        internal const int TsmPathMax = 0x400;
        internal const int TsmNameMax = 0xff;

        internal const int TsmMaxManagementClassNameLength =  30;
        internal const int TsmMaxCopygroupDestinationLength = 30;
        internal const int TsmMaxOwnerLength = 64;
        internal const int TsmMaxFilespaceNameLength = 0x400;
        internal const int TsmMaxFilespaceTypeLength = 0x20;
        internal const int TsmMaxHighLevelLength = 0x400;
        internal const int TsmMaxLowLevelLength = 0x100;
        internal const int TsmMaxObjectInfoLength = 0xff;
        internal const int TsmMaxFilespaceInfoLength = 500;
        internal const int TsmMaxServerNameLength = 64;
        internal const int TsmMaxServerTypeLength = 0x20;
        internal const int TsmMaxRcMsgLength = 0x400;
        internal const int TsmMaxPlatformLength = 0x10;
        internal const int TsmMaxIdLength = 0x40;
        internal const int TsmMaxDomainLength = 0x1e;
        internal const int TsmMaxPolicySetNameLength = 0x1e;

        /// <summary>
        /// Byte values for ObjectName.objType, passed as tsmObjectType to CreateObjectName and
        /// DeleteObject.
        /// </summary>
        internal const byte TsmObjectFile = 1;
        internal const byte TsmObjectDirectory = 2;

        /// <summary>
        /// Vote values for ending a transaction; NativeUtilities.DeleteObject sends TsmVoteCommit.
        /// </summary>
        internal const int TsmVoteCommit = 1;
        internal const int TsmVoteAbort = 2;

        /// <summary>
        /// Byte-typed to match the objState field of QueryBackupData.
        /// </summary>
        internal const byte TsmActive = 1;
        internal const byte TsmInActive = 2;
        internal const byte TsmAnyMatch = 0xff;

        /// <summary>
        /// Flag for TsmSetUp and TsmCleanUp. NativeUtilities also reuses these 1 and 0 values for
        /// other fields, such as useUnicode and bEncryptKeyEnabled.
        /// </summary>
        internal const int TsmMultiThread = 1;
        internal const int TsmSingleThread = 0;

        /// <summary>
        /// Each structure's stVersion field must hold one of these values before the structure is
        /// passed to the library; for example, StartSession sets TsmInitIn.stVersion to
        /// InitExInVersion, which is 4.
        /// </summary>
        internal const int ManagementClassBindKeyVersion = 1;
        internal const int EnvSetUpVersion = 4;
        internal const int InitExInVersion = 4;
        internal const int ApiVersionExVer = 2;
        internal const int RegisterFilespaceDataVersion = 1;
        internal const int ObjectAttributeVersion = 2;
        internal const int DataBlockVersion = 2;
        internal const int QueryBackupDataVersion = 2;
        internal const int QryRespBackupDataVersion = 5;
        internal const int QueryFilespaceDataVersion = 1;
        internal const int QueryResponseFilespaceDataVersion = 4;
        internal const int GetListVersion = 2;
        internal const int GetListPORVersion = 3;
        internal const int PartialObjVersion = 1;
        internal const int SessionInfoVersion = 3;
        internal const int DelBackupVersion = 1;
        internal const int DelArchiveVersion = 1;
        internal const int DelBackupIdVersion = 1;

        /// <summary>
        /// Fills the caller's structure with the loaded library's level and returns nothing, so
        /// ValidateAPILibrary judges the result from the fields alone. ExactSpelling here and on
        /// every later import stops the runtime from trying names with an A or W suffix.
        /// </summary>
        [DllImport("tsmapi64.dll", EntryPoint = "tsmQueryApiVersionEx", ExactSpelling = true, SetLastError = true)]
        internal static extern void TsmQueryApiVersionEx(ref TsmApiVersion apiVersion);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmQuerySessInfo", ExactSpelling = true, SetLastError = true)]
        internal static extern short TsmQuerySessInfo(uint tsmHandle, ref TsmSessionInfo sessInfoP);

        [DllImport("tsmapi64.dll", EntryPoint="tsmSetUp", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmSetUp(int mtFlag, ref TsmEnvSetup envSetUp);

        /// <summary>
        /// This is the only import with CharSet.Unicode at method level. The StringBuilder is
        /// therefore passed as a wide-character buffer that the library writes the message into,
        /// and its capacity sets how much text fits.
        /// </summary>
        [DllImport("tsmapi64.dll", EntryPoint = "tsmRCMsg", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern short TsmRCMsg(uint tsmHandle, short tsmRC, StringBuilder msg);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmCleanUp", ExactSpelling = true, SetLastError = true)]
        internal static extern short TsmCleanUp(int mtFlag);

        /// <summary>
        /// tsmHandleP receives the new session handle; the two structures carry login data in and
        /// server details out.
        /// </summary>
        [DllImport("tsmapi64.dll", EntryPoint = "tsmInitEx", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmInitEx(ref uint tsmHandleP, ref TsmInitIn tsmInitExInP, ref TsmInitOut tsmInitExOutP);

        /// <summary>
        /// SuppressUnmanagedCodeSecurity skips the runtime's code access security stack walk for
        /// this call on .NET Framework.
        /// </summary>
        [DllImport("tsmapi64.dll", EntryPoint = "tsmTerminate", ExactSpelling = true, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern short TsmTerminate(uint tsmHandle);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmRegisterFS", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmRegisterFilespace(uint tsmHandle, ref RegFSData regFilespaceP);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmBeginTxn", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmBeginTxn(uint tsmHandle);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmBindMC", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmBindManagementClass(uint tsmHandle, ref ObjectName objNameP, SendType sendType,
                                                            ref ManagementClassBindingKey mcBindKeyP);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmSendObj", ExactSpelling = true, SetLastError = true)]
        internal static extern short TsmSendObj(uint tsmHandle, SendType sendType, IntPtr sendBuff, ref ObjectName objNameP, ref ObjectAttributes objAttrPtr, IntPtr dataBlkPtr);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmSendData", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmSendData(uint tsmHandle, ref DataBlk dataBlkPtr);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmEndSendObj", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmEndSendObj(uint tsmHandle);

        /// <summary>
        /// TsmDeleteInfo is marshalled by value rather than as a pointer, so the whole
        /// explicit-layout union is copied for the call.
        /// </summary>
        [DllImport("tsmapi64.dll", EntryPoint = "tsmDeleteObj", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmDeleteObj(uint tsmHandle, TsmDeleteType tsmDeleteType, TsmDeleteInfo tsmDeleteInfo);

        /// <summary>
        /// reason receives a ushort from the library in addition to the short return code.
        /// </summary>
        [DllImport("tsmapi64.dll", EntryPoint = "tsmEndTxn", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmEndTxn(uint tsmHandle, byte vote, ref ushort reason);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmBeginGetData", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmBeginGetData(uint tsmHandle, byte mountWait, GetType getType, ref GetList dsmGetObjListP);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmGetObj", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmGetObj(uint tsmHandle, ref Struct64 objIdP, ref DataBlk dataBlkPtr);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmEndGetObj", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmEndGetObj(uint tsmHandle);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmGetData", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmGetData(uint tsmHandle, ref DataBlk dataBlkPtr);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmEndGetData", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmEndGetData(uint tsmHandle);

        /// <summary>
        /// Two overloads bind the same tsmBeginQuery entry point. The IntPtr form takes any
        /// prepared query buffer, and the ref form marshals a QueryBackupData directly.
        /// </summary>
        [DllImport("tsmapi64.dll", EntryPoint = "tsmBeginQuery", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmBeginQuery(uint tsmHandle, QueryType queryType, IntPtr queryBuffer);

        [DllImport("tsmapi64.dll", SetLastError=true, EntryPoint="tsmBeginQuery", ExactSpelling = true)]
        internal static extern short TsmBeginQuery(uint tsmHandle, QueryType queryType, ref QueryBackupData queryBuffer);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmGetNextQObj", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmGetNextQueryObj(uint tsmHandle, ref DataBlk dataBlkPtr);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmEndQuery", ExactSpelling = true, SetLastError=true)]
        internal static extern short TsmEndQuery(uint tsmHandle);

        [DllImport("tsmapi64.dll", EntryPoint = "tsmRetentionEvent", ExactSpelling = true, SetLastError = true)]
        internal static extern short TsmRetentionEvent(ref tsmRetentionEventIn_t tsmRetentionEventInP, ref tsmRetentionEventOut_t tsmRetentionEventOutP);

        private NativeMethods()
        {
        }
    }
}

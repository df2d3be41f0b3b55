namespace Melretro.IO.TSM
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Wrappers over TSM native methods. All public methods MUST receive a valid TsmSessionHandle, otherwise safe handle won't be released
    /// and further call to C api may provoke undefined behaviour.
    /// </summary>
    internal static class NativeWrappers
    {
        #region Environment

        /// <summary>
        /// A wrapper over the TSM API TsmQueryApiVersion function.
        /// </summary>
        /// <param name="libApiVersion">Where to store the version of the TSM API.</param>
        internal static void QueryAPIVersionEx(ref TsmApiVersion libApiVersion)
        {
            // The first call into the native library happens here, so a missing tsmapi64.dll
            // surfaces as DllNotFoundException rather than as a return code.
            try
            {
                NativeMethods.TsmQueryApiVersionEx(ref libApiVersion);
            }
            catch (DllNotFoundException)
            {
                // The DLL failure is turned into a session query exception so callers need to
                // handle only the library's own exception types.
                throw new TsmQuerySessionException(TSMConstants.TsmLibraryNotFound);
            }
        }

        /// <summary>
        /// Set up environment.
        /// This function establishes important process-wide information that individual sessions inherit.
        /// The application must establish this environment before calling the Init verb or the application might behave
        /// unpredictably.
        /// If the application ends without calling TsmCleanUp function, TSM API does cleanup before ending.
        /// </summary>
        /// <param name="mtFlag">
        /// DSM_MT_NONE		-> Single-threaded, serializes access to all verbs.<br/>
        /// DSM_MT_MTLK		-> Multi-threaded, serializes access to all verbs specific to a session.
        /// The TSM API can handle multiple sessions simultaneously using multithreaded lock.<br/>
        /// DSM_MT_MTNOLK	-> Multithreaded, no lock, Access is serialized by the application.
        /// Each Init verb serializes access to Init verbs only with the TSM API.
        /// The application must separately serialize access to all other verbs.
        /// In this mode, you should use TsmEnvSetup.
        /// </param>
        /// <param name="envSetUp">TSM API environment options. Can be null.</param>
        internal static void SetUpEnvironment(int mtFlag, TsmEnvSetup envSetUp)
        {
            // The environment must be set up once per process before any session is opened, and
            // the mtFlag passed here should match the one later given to CleanUpEnvironment.
            short tsmReturnCode = NativeMethods.TsmSetUp(mtFlag, ref envSetUp);
            if (tsmReturnCode != 0)
            {
                // Session handle 0 is passed because no session exists yet when the environment
                // itself fails.
                string errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, 0);
                throw new TsmEnvironmentSetupException(errorMessage);
            }
        }

        /// <summary>
        /// Tears down environment that TSM API has set up, releasing any resources it has
        /// allocated since the last call to setup completed successfully.
        /// </summary>
        /// <param name="mtFlag">Same as in <seealso cref="SetUpEnvironment"/></param>
        internal static void CleanUpEnvironment(int mtFlag)
        {
            // Cleanup tears down process-wide state, so it must run only after every session
            // opened under this environment is closed.
            short tsmReturnCode = NativeMethods.TsmCleanUp(mtFlag);
            if (tsmReturnCode != 0)
            {
                string errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, 0);
                throw new TsmEnvironmentSetupException(errorMessage);
            }
        }

        #endregion

        #region Session

        /// <summary>
        /// A wrapper over the TSM API TsmInit function. This function starts a new client session with TSM.
        /// </summary>
        /// <param name="sessionHandleOut">Output, contains the handle of the new session.</param>
        /// <param name="initIn">Options and passwords for session initialization. Can be null.</param>
        /// <param name="initOut">Output, TSM server information. Can be null.</param>
        internal static void InitSession(ref uint sessionHandleOut, ref TsmInitIn initIn, ref TsmInitOut initOut)
        {
            var tsmReturnCode = NativeMethods.TsmInitEx(ref sessionHandleOut, ref initIn, ref initOut);
            // A non-zero code means no usable session was opened; the handle value returned so far
            // is still handed to the error lookup so it can be torn down with the message.
            if (tsmReturnCode != 0)
            {
                string errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, sessionHandleOut);
                throw new TsmSessionInitException(errorMessage);
            }
        }

        /// <summary>
        /// Returns information for a specific session. Use this function to retrieve the session information for the OPTIONS
        /// and PASSWORD values obtained from the TSM server.
        /// </summary>    
        /// <param name="sessionHandle">Session handle, returned by the Init call.</param>
        /// <param name="sessionInfo">Output, where session options and passwords are stored.</param>
        internal static void QuerySessionInfo(uint sessionHandle, ref TsmSessionInfo sessionInfo)
        {
            // sessionHandle is the raw handle from InitSession, not the safe handle type, so
            // nothing here releases the session on failure.
            var tsmReturnCode = NativeMethods.TsmQuerySessInfo(sessionHandle, ref sessionInfo);
            if (tsmReturnCode != 0)
            {
                var errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, sessionHandle);
                throw new TsmQuerySessionException(errorMessage);
            }
        }

        /// <summary>
        /// A wrapper over the TSM API TsmRegisterFileSpace function. This function registers a file space with the TSM server.
        /// A file space is a logical space on a client workstation file system. A file space can have multiple backup versions
        /// of any object that it stores. Specifies different file space names to distinguish any number of unique backup
        /// versions.
        /// </summary>
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        /// <param name="filespaceData">A TSM_REGFS_DATAIN structure that identifies the filespace to register and is
        /// explained in the TSM API manual.</param>
        internal static void RegisterFilespace(TsmSessionHandle sessionHandle, ref RegFSData filespaceData)
        {
            // Every wrapper that takes a TsmSessionHandle asserts it first; casting a null safe
            // handle to uint would fail before the native call anyway.
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            var tsmReturnCode = NativeMethods.TsmRegisterFilespace((uint)sessionHandle, ref filespaceData);
            // Code 2062 is accepted as success alongside 0, so registering a filespace that is
            // already there does not stop a run from repeating the registration.
            if (tsmReturnCode != 0 && tsmReturnCode != NativeMethods.TsmRcFilespaceAlreadyRegistered)
            {
                string errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmFilespaceRegistrationException(errorMessage);
            }
        }

        #endregion

        #region Transactions

        /// <summary>
        /// A wrapper over TsmBeginTxn function. This function notifies the server that the client is beginning a logical unit
        /// of work. A client must call this function based on the following requirements:
        /// Transactions must be initiated by the client.
        /// Beginning a transaction does not require communication with the server. It marks the beginning of the current
        /// transaction so that the client can optionally back out all operations, either sends or deletes, to all objects within
        /// the transaction.
        /// </summary>  
        /// <param name="sessionHandle">Session handle, returned by the Init call.</param>
        internal static void BeginTransaction(TsmSessionHandle sessionHandle)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            // Beginning a transaction does not talk to the server, so a failure here points at the
            // local session state rather than the network.
            var tsmReturnCode = NativeMethods.TsmBeginTxn((uint)sessionHandle);
            if (tsmReturnCode != 0)
            {
                string errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmBeginTransactionException(errorMessage);
            }
        }

        /// <summary>
        /// A wrapper over TsmEndTxn function. This function notifies the server that the transaction has ended and deletes
        /// transaction recovery logs that were stored for the transaction. This function must be called for transaction
        /// completion. This function must be preceded by <seealso cref="BeginTransaction"/>.
        /// </summary>
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        /// <param name="vote">Input, vote that the client makes on whether to commit the transaction, specified by one
        /// of the defined values 0 or 1 for DSMABORT or DSMCOMMIT respectively.</param>       
        internal static void EndTransaction(TsmSessionHandle sessionHandle, byte vote)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            // The server writes its own reason code into this value when the transaction is not
            // committed; it starts at 0 so a client-side failure can be told apart.
            var reason = (ushort)0;
            var tsmReturnCode = NativeMethods.TsmEndTxn((uint)sessionHandle, vote, ref reason);
            if (tsmReturnCode != 0)
            {
                // A non-zero reason takes priority over the return code because it carries the
                // server's explanation for rejecting the vote.
                if (reason != 0)
                {
                    string errorMessage = NativeUtilities.GetErrorMessageKill((short)reason, (uint)sessionHandle);
                    throw new TsmEndTransactionException(errorMessage);
                }

                // Reached only when the call failed but the server gave no reason, so the client
                // return code is the only information left.
                string clientErrorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmEndTransactionException(clientErrorMessage);
            }
        }

        #endregion

        #region SendObject

        /// <summary>
        /// A wrapper over the TsmBindMc function. This function informs TSM that you want to group data into one management
        /// class during a Send Object operation.
        /// </summary>
        /// 
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        /// <param name="objectName">The TSM object name</param>
        /// <param name="sendType">The type of object being sent, from SendType enumeration.</param>
        /// <param name="mcBindingKey">This structure identifies the transaction and management class to which you want
        /// to bind objects that are stored in TSM.</param>
        internal static void BindManagementClass(TsmSessionHandle sessionHandle, ref ObjectName objectName,
            SendType sendType, ref ManagementClassBindingKey mcBindingKey)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            // Binding must come before SendObject for the same object name, or the object falls
            // back to the domain default management class.
            var tsmReturnCode = NativeMethods.TsmBindManagementClass((uint)sessionHandle, ref objectName, sendType,
                ref mcBindingKey);
            if (tsmReturnCode != 0)
            {
                string errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmBindManagementClassException(errorMessage);
            }
        }

        /// <summary>
        /// A wrapper over TsmSendObj function. This function connects to TSM, if a connection is not already present, and
        /// requests TSM to prepare to store an object. It specifies the attributes of the object to be stored and, optionally,
        /// identifies a buffer of data that is to be sent to TSM to store. If no data is specified on this call, call
        /// <seealso cref="SendData"/> to send the data for the object. After you send all objects, you must call
        /// <seealso cref="EndSendObject"/> to let TSM commit the transaction containing the objects.
        /// Before calling <seealso cref="SendObject"/> complete these steps:
        /// Point to the destination object. The objName parameter is a pointer to an object name of keys that uniquely
        /// identify the object in TSM storage.
        /// Indicate the type and size of the data being stored. The objAttr parameter is a pointer to a structure
        /// identifying the object.
        /// Specify a management class. You must specify a management class if the stored object cannot use the domain
        /// default. This is done either by calling TsmBindManagementClass function before calling
        /// TsmSendObj.
        /// </summary>
        /// 
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        /// <param name="sendType">The type of object being sent, from SendType enumeration.</param>
        /// <param name="sendBuffer">A pointer to the send buffer; reserved field, set to zero (0).</param>
        /// <param name="objectName">A pointer to an object name of keys that uniquely identify the object in TSM
        /// storage.</param>
        /// <param name="objectAttributes">A pointer to ObjAttr structure identifying the object.</param>
        /// <param name="dataBlock"> If the object is being sent inline, point to the data block describing the object data.
        /// Otherwise, this parameter is set to NULL.</param>
        internal static void SendObject(TsmSessionHandle sessionHandle, SendType sendType, IntPtr sendBuffer,
            ref ObjectName objectName, ref ObjectAttributes objectAttributes, IntPtr dataBlock)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            // sendBuffer and dataBlock may be IntPtr.Zero; then the data, if any, has to follow
            // through SendData before EndSendObject.
            var tsmReturnCode = NativeMethods.TsmSendObj((uint)sessionHandle, sendType, sendBuffer,
                ref objectName, ref objectAttributes, dataBlock);

            if (tsmReturnCode != 0)
            {
                string errorMessage = NativeUtilities.GetErrorMessageNoKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmSendObjectException(errorMessage);
            }
        }

        /// <summary>
        /// A wrapper over TsmEndSendObj function. This function signals to TSM that the last SendData of an object is
        /// complete. It commits the object to a TSM server. This function must follow sending an object with
        /// <seealso cref="SendObject"/> function to TSM.
        /// </summary>
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        internal static void EndSendObject(TsmSessionHandle sessionHandle)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            var tsmReturnCode = NativeMethods.TsmEndSendObj((uint)sessionHandle);

            if (tsmReturnCode != 0)
            {
                // Unlike the session and transaction wrappers, the send, delete and begin-query
                // wrappers use the NoKill lookup, so the session stays usable for EndTransaction
                // or a retry.
                string errorMessage = NativeUtilities.GetErrorMessageNoKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmEndSendObjectException(errorMessage);
            }
        }

        /// <summary>
        /// A wrapper over TsmDeleteObj function. This function deletes one or more objects from storage managed by TSM.
        /// </summary>
        /// <param name="sessionHandle">Session handle.</param>
        /// <param name="deleteType">Specifies whether this delete request is for an ACTIVE, BACKUP, or ARCHIVE object.
        /// </param>
        /// <param name="deleteInfo">A pointer to a structure that describes the information needed to delete a file or
        /// archive object.</param>
        internal static void DeleteObject(TsmSessionHandle sessionHandle, TsmDeleteType deleteType,
            TsmDeleteInfo deleteInfo)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            // deleteInfo is passed by value, unlike the ref structures on the other calls.
            var tsmReturnCode = NativeMethods.TsmDeleteObj((uint)sessionHandle, deleteType, deleteInfo);

            if (tsmReturnCode != 0)
            {
                string errorMessage = NativeUtilities.GetErrorMessageNoKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmDeleteObjectException(errorMessage);
            }
        }

        /// <summary>
        /// A wrapper over TsmSendData function. This function sends data to TSM when only limited buffer space is available in the
        /// client application.
        /// </summary>
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        /// <param name="dataBlock">A DataBlk structure that specifies the length and address of the data to be sent
        /// to TSM</param>       
        internal static void SendData(TsmSessionHandle sessionHandle, ref DataBlk dataBlock)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            var tsmReturnCode = NativeMethods.TsmSendData((uint)sessionHandle, ref dataBlock);

            if (tsmReturnCode != 0)
            {
                string errorMessage = NativeUtilities.GetErrorMessageNoKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmSendDataException(errorMessage);
            }
        }

        #endregion

        #region Query

        /// <summary>
        /// A wrapper over TsmBeginQuery function. This function begins the process of requesting information from TSM. This function
        /// returns immediately to the application so that it can use processing time while TSM gathers the requested
        /// information. If necessary, call this function multiple times to obtain enough processing time.
        /// </summary>
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        /// <param name="queryType">The type of data to query. Possible types are Backup, Archive and Filespace.</param>
        /// <param name="queryBuffer">Pointer to the queryBlkIn, desribing the type of data to query.</param>
        internal static void BeginQuery(TsmSessionHandle sessionHandle, QueryType queryType, IntPtr queryBuffer)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            var tsmReturnCode = NativeMethods.TsmBeginQuery((uint)sessionHandle, queryType, queryBuffer);

            // Code 2 is tolerated only in this pointer overload, so a query that matches nothing
            // reaches GetNextQueryObject instead of throwing; the ref overload below throws on it.
            if (tsmReturnCode != 0 && tsmReturnCode != (short)DSMRC.DSM_RC_NO_MATCH)
            {
                var errorMessage = NativeUtilities.GetErrorMessageNoKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmBeginQueryException(errorMessage);
            }
        }


        /// <summary>
        /// A wrapper over TsmBeginQuery function. This function begins the process of requesting information from TSM. This function
        /// returns immediately to the application so that it can use processing time while TSM gathers the requested
        /// information. If necessary, call this function multiple times to obtain enough processing time.
        /// </summary>
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        /// <param name="queryType">The type of data to query. Possible types are Backup, Archive and Filespace.</param>
        /// <param name="queryBuffer">Pointer to the queryBlkIn, desribing the type of data to query.</param>
        internal static void BeginQuery(TsmSessionHandle sessionHandle, QueryType queryType, ref QueryBackupData queryBuffer)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            // This overload is used by GetObjectID; any non-zero code, including 2, throws here,
            // so a missing object fails at the start of the query.
            var tsmReturnCode = NativeMethods.TsmBeginQuery((uint)sessionHandle, queryType, ref queryBuffer);

            if (tsmReturnCode != 0)
            {
                var errorMessage = NativeUtilities.GetErrorMessageNoKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmBeginQueryException(errorMessage);
            }
        }        

        /// <summary>
        /// A wrapper over TsmEndQuery function. This function terminates a query. Call this function when you have retrieved
        /// all of the desired response data from a <seealso cref="BeginQuery"/> function call.
        /// </summary>
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        internal static void EndQuery(TsmSessionHandle sessionHandle)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            var tsmReturnCode = NativeMethods.TsmEndQuery((uint)sessionHandle);

            if (tsmReturnCode != 0)
            {
                var errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmEndQueryException(errorMessage);
            }
        }

        /// <summary>
        /// A wrapper over TsmGetNextQueryObj function. This function retrieves the response data from all queries described in
        /// TSM CAPI Reference Manual. The query can be for an archive object or NAS file or for a backup object (plain or NAS).
        /// This function must be preceded by <seealso cref="BeginQuery"/> function call.
        /// </summary>
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        /// <param name="dataBlock">A DataBlk structure into which this function places a block of response data.
        /// If more response data is available than buffer space allows, this function sets the cont_data flag in the DataBlk
        /// control block. Each call to the function returns at most one matching response object, but the response object can
        /// span multiple function calls.</param>
        /// <returns>DSM_RC, result code defined as:
        /// DSM_RC_QUERY_MORE_DATA (2200)	-	More response data pending; additional calls are required to get the complete
        /// DataBlk.<br/>
        /// DSM_RC_MORE_DATA (121)			-	No more response data to receive.
        /// </returns>
        internal static short GetNextQueryObject(TsmSessionHandle sessionHandle, ref DataBlk dataBlock)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            var tsmReturnCode = NativeMethods.TsmGetNextQueryObj((uint)sessionHandle, ref dataBlock);
            // 0, 2200, 121 and 2 are the codes a caller must handle; any other code throws, and
            // the session is torn down with the message.
            if (tsmReturnCode != 0 && tsmReturnCode != (short)DSMRC.DSM_RC_QUERY_MORE_DATA && tsmReturnCode != (short)DSMRC.DSM_RC_MORE_DATA && tsmReturnCode != (short)DSMRC.DSM_RC_NO_MATCH)
            {
                var errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmGetNextQueryObjectException(errorMessage);
            }
            // The code is returned so the caller's loop can tell "more data" (2200) from
            // "finished" (121) or "no match" (2).
            return tsmReturnCode;
        }

        #endregion

        #region Retrieve objects

        /// <summary>
        /// A wrapper over TsmBeginGetData function. This function tells TSM to prepare to receive objects that can be returned
        /// agregated, and it informs TSM of the restore and setup options. You must call this function before each <seealso
        /// cref="GetObject"/> function call. This function must be followed by one <seealso cref="GetObject"/> call per
        /// each returned object and a subsequent calling to <seealso cref="EndGetData"/> function.
        /// </summary>
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        /// <param name="mountWait">Tape mount actions are automatically not disabled (0).</param>
        /// <param name="getType">The type of objects to be returned, from GetType enumeration.</param>
        /// <param name="getObjList">The number and Tivoli Storage Manager server identifiers (TSMIDs) for each object
        /// that the client will send to the server.</param>
        internal static void BeginGetData(TsmSessionHandle sessionHandle, byte mountWait, GetType getType,
            ref GetList getObjList)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            // One BeginGetData must open each get sequence, and EndGetData must close it even when
            // GetObject throws.
            var tsmReturnCode = NativeMethods.TsmBeginGetData((uint)sessionHandle, mountWait, getType, ref getObjList);
            if (tsmReturnCode != 0)
            {
                var errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmBeginGetDataException(errorMessage);
            }
        }

        /// <summary>
        /// A wrapper over TsmEndGetData function. This function terminates the get session. This function does not require
        /// network communications between a client and TSM servers. It must be preceded by <seealso
        /// cref="BeginGetData"/> function.
        /// </summary>
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        internal static void EndGetData(TsmSessionHandle sessionHandle)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            var tsmReturnCode = NativeMethods.TsmEndGetData((uint)sessionHandle);
            if (tsmReturnCode != 0)
            {
                var errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmEndGetDataException(errorMessage);
            }
        }

        /// <summary>
        /// A wrapper over TsmGetObj function. TsmGetObj is a generic function that your application calls to retrieve backup
        /// object data. This function is the include-exclude, management class, copy group, and return code processing.
        /// </summary>
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        /// <param name="objId">A pointer to the Object ID of the instance of the object that you want to retrieve.
        /// </param>
        /// <param name="dataBlock">A pointer to a data block that describes the object data to be returned.</param>
        /// <returns>DSM_RC, result code defined as:
        /// DSMRC_MORE_DATA (121)		-	All of the object has been returned.<br/>
        /// DSMRC_QUERY_MORE_DATA (2200)-	Multi-block receive. TsmGetData must be called to receive the remainder of the
        /// inline data.
        /// In either case, EndGetObj function must be called. Or it could be an error.
        /// For inline data, you must call TsmGetData function after the receipt of DSMRC_QUERY_MORE_DATA (2200).
        /// </returns>
        internal static short GetObject(TsmSessionHandle sessionHandle, ref Struct64 objId, ref DataBlk dataBlock)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            var tsmReturnCode = NativeMethods.TsmGetObj((uint)sessionHandle, ref objId, ref dataBlock);

            // Code 2 is reported as its own exception type so callers can treat a missing object
            // id apart from a transfer error; the native text goes in Data["TSMMessage"].
            if (tsmReturnCode == (short)DSMRC.DSM_RC_NO_MATCH)
            {
                TsmObjectNotFoundException exception = new TsmObjectNotFoundException("No backup found with specified tsmid.");

                string errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, (uint)sessionHandle);

                exception.Data.Add("TSMMessage", errorMessage);

                throw exception;
            }

            // Both 121 and 2200 count as success here; with 2200 the caller must keep calling
            // GetData until the remaining inline data is read.
            if (tsmReturnCode != (short)DSMRC.DSM_RC_MORE_DATA && tsmReturnCode != (short)DSMRC.DSM_RC_QUERY_MORE_DATA && tsmReturnCode != 0)
            {
                var errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmGetObjectException(errorMessage);
            }

            return tsmReturnCode;
        }

        /// <summary>
        /// A wrapper over TsmEndGetObj function. This function informs the TSM server that you are finished receiving data for
        /// one object. You must call this function after an error or after completing a send of an object. This function must
        /// be preceded by <seealso cref="GetObject"/> function.
        /// </summary>
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        internal static void EndGetObject(TsmSessionHandle sessionHandle)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            var tsmReturnCode = NativeMethods.TsmEndGetObj((uint)sessionHandle);
            if (tsmReturnCode != 0)
            {
                var errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmEndGetObjectException(errorMessage);
            }
        }

        /// <summary>
        /// A wrapper over TsmGetData. TsmGetData is a generic function that your application calls to retrieve data in the
        /// middle of receiving inline object data. TsmGetData must be called until data is exhausted. This function must be
        /// preceded by <seealso cref="GetObject"/> function.
        /// </summary>
        /// <param name="sessionHandle">Input, session handle, returned by the Init call.</param>
        /// <param name="dataBlock">A pointer to a data block that describes the object data to be returned.</param>
        internal static short GetData(TsmSessionHandle sessionHandle, ref DataBlk dataBlock)
        {
            Melretro.SQLsafe.Shared.ArgumentHelper.AssertNotNull(sessionHandle, "sessionHandle");
            
            var tsmReturnCode = NativeMethods.TsmGetData((uint)sessionHandle, ref dataBlock);
            // GetData follows the same codes as GetObject: loop while it returns 2200 and stop at
            // 121.
            if (tsmReturnCode != 0 && tsmReturnCode != (short)DSMRC.DSM_RC_QUERY_MORE_DATA && tsmReturnCode != (short)DSMRC.DSM_RC_MORE_DATA)
            {
                var errorMessage = NativeUtilities.GetErrorMessageKill(tsmReturnCode, (uint)sessionHandle);
                throw new TsmGetDataException(errorMessage);
            }

            return tsmReturnCode;
        }
       
        #endregion

        /// <summary>
        /// A wrapper over tsmRetentionEvent: puts a hold on archive objects, or releases it, on the
        /// session that eventIn names.
        /// </summary>
        internal static void RetentionEvent(ref tsmRetentionEventIn_t eventIn, ref tsmRetentionEventOut_t eventOut)
        {
            var tsmReturnCode = NativeMethods.TsmRetentionEvent(ref eventIn, ref eventOut);
            if (tsmReturnCode != 0)
            {
                var errorMessage = NativeUtilities.GetErrorMessageNoKill(tsmReturnCode, eventIn.tsmHandle);
                throw new TsmRetentionException(errorMessage);
            }
        }

        /// <summary>
        /// Terminates an open session with TSM. Call this function only after you call TsmInit to open the session. Once you
        /// close the session, the session handle is no longer valid. This function must be called after all transactions and
        /// functions have completed execution.
        /// 
        /// First, it verifies whether the session handle is valid.
        /// Second, it connects to the server and verifies the configuration.
        /// Third, it determines whether communications are operational and sends a signal to the server if the
        /// communication is operational.
        /// Last, it gracefully terminates the session between the client and the TSM server, and releases resources
        /// associated with the session.
        /// </summary>
        /// <param name="sessionHandle">Handle of the open session.</param>
        internal static void TerminateSession(TsmSessionHandle sessionHandle)
        {
            // A null handle is ignored, so calling this twice or after a failed init does not
            // throw; closing the safe handle is what ends the native session.
            if (sessionHandle != null)
            {
                sessionHandle.Close();
            }
        }
    }
}

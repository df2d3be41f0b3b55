/*
 * Builds TSM backup and archive queries for names in the constant filespace, runs them through
 * NativeWrappers and copies the native responses into managed structs. Each query follows the same
 * order. First the name struct, then a query struct pointing to it, are copied into unmanaged
 * memory. Then BeginQuery opens the query, and GetNextQueryObject is called while it reports
 * DSM_RC_QUERY_MORE_DATA, refilling one response buffer each time. EndQuery closes it. GetObjectID
 * keeps a single result, while PerformQuery collects every response into a list.
 */
namespace Melretro.IO.TSM
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Helpers that build backup queries against the fixed "MelretroSPbackup" filespace and turn the
    /// native responses into managed objects.
    /// </summary>
    internal static class QueryTsm
    {
        /// <summary>
        /// Get the Tivoli Object identifier by the high and low name
        /// </summary>
        /// <param name="tsmSessionHandle"></param>
        /// <param name="high"></param>
        /// <param name="low"></param>
        /// <param name="tsmObjectType"></param>
        /// <returns></returns>
        internal static Struct64 GetObjectID(TsmSessionHandle tsmSessionHandle, string high, string low, byte tsmObjectType)
        {
            // Both names must begin with the directory separator, matching what SplitFullPath in
            // TsmHelper produces: with the backslash separator, "db" and "full.bak" become "\db"
            // and "\full.bak", while "\db" is left unchanged.
            if (!high.StartsWith(Path.DirectorySeparatorChar.ToString()))
            {
                high = high.Insert(0, Path.DirectorySeparatorChar.ToString());
            }
            if (!low.StartsWith(Path.DirectorySeparatorChar.ToString()))
            {
                low = low.Insert(0, Path.DirectorySeparatorChar.ToString());
            }


            var queryBackupData = new QueryBackupData();

            ObjectName objName = new ObjectName();
            objName.fs = TSMConstants.FilespaceName;
            objName.hl = high;
            objName.ll = low;
            objName.objType = tsmObjectType;

            // The name goes to unmanaged memory because the query struct holds it by pointer;
            // false is right here because the fresh block holds no earlier structure to release.
            IntPtr pObjName = Marshal.AllocHGlobal(Marshal.SizeOf(objName));
            Marshal.StructureToPtr(objName, pObjName, false); // delete memory marked as false

            queryBackupData.stVersion = NativeMethods.QueryBackupDataVersion;
            queryBackupData.objName = pObjName;
            queryBackupData.owner = null;
            queryBackupData.objState = 1; //all objects including inactives

            try
            {
                // This overload takes the query struct by reference and throws on every nonzero
                // code, DSM_RC_NO_MATCH included, unlike the IntPtr overload that PerformQuery
                // uses.
                NativeWrappers.BeginQuery(tsmSessionHandle, QueryType.Backup, ref queryBackupData);
            }
            catch
            {
                // The name buffer stays allocated while the responses are read; it is freed here
                // only when the query did not begin.
                Marshal.FreeHGlobal(pObjName);
                throw;
            }

            // The buffer is sized for exactly one QryRespBackupData and carries its stVersion, so
            // every GetNextQueryObject call overwrites the same block.
            var objQueryResponseData = new QryRespBackupData { stVersion = NativeMethods.QryRespBackupDataVersion };
            var datablk = new DataBlk { stVersion = NativeMethods.DataBlockVersion };
            int respBackupDataSize = Marshal.SizeOf(typeof(QryRespBackupData));
            datablk.bufferLen = (uint)respBackupDataSize;
            var pRespBuff = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(QryRespBackupData)));            
            Marshal.StructureToPtr(objQueryResponseData, pRespBuff, false);
            datablk.bufferPtr = pRespBuff;

            short tsmReturnCode = (short)DSMRC.DSM_RC_QUERY_MORE_DATA;
            try
            {
                // Nothing is read inside the loop, so when several versions match only the
                // response last written to the buffer is kept.
                while (tsmReturnCode == (short)DSMRC.DSM_RC_QUERY_MORE_DATA)
                {
                    tsmReturnCode = NativeWrappers.GetNextQueryObject(tsmSessionHandle, ref datablk);
                }
            }
            finally
            {
                // The buffer is copied out only when the loop ended with DSM_RC_MORE_DATA; after 0
                // or DSM_RC_NO_MATCH the struct built above is kept unchanged, and its objId is
                // what the caller receives.
                if (tsmReturnCode == (short)DSMRC.DSM_RC_MORE_DATA)
                {
                    objQueryResponseData = (QryRespBackupData)Marshal.PtrToStructure(pRespBuff, typeof(QryRespBackupData));
                }
                Marshal.FreeHGlobal(pRespBuff);
                Marshal.FreeHGlobal(pObjName);
            }
            
            // EndQuery is skipped if GetNextQueryObject throws; that wrapper has then already ended
            // the session, and the query with it.
            NativeWrappers.EndQuery(tsmSessionHandle);

            Struct64 objId = new Struct64
            {
                hi = objQueryResponseData.objId.hi,
                lo = objQueryResponseData.objId.lo
            };

            return objId;
        }

        /// <summary>
        /// Query the Tivoli internal objects
        /// </summary>
        /// <param name="tsmSessionHandle"></param>
        /// <param name="objectType"></param>
        /// <param name="highlevel"></param>
        /// <param name="lowlevel"></param>
        /// <returns></returns>
        internal static List<QueryResponseBackupData> GetTsmMetadata(TsmSessionHandle tsmSessionHandle, byte objectType, string highlevel, string lowlevel)
        {
            List<QueryResponseBackupData> response;

            // Unlike GetObjectID, no separator is added here; TsmHelper passes names from
            // SplitFullPath or a separator-plus-"*" pattern.
            var objName = new ObjectName();
            objName.objType = objectType;
            objName.fs = TSMConstants.FilespaceName;
            objName.hl = highlevel;
            objName.ll = lowlevel;

            var queryBackupData = new QueryBackupData { stVersion = NativeMethods.QueryBackupDataVersion, objState = (byte)1 };
            //build queryBackupData struct                                       

            IntPtr objPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ObjectName)));
            Marshal.StructureToPtr(objName, objPointer, false);
            // objName must be set before the query struct is copied on the next lines, because
            // StructureToPtr copies the field values as they are at that moment.
            queryBackupData.objName = objPointer;

            var queryDataPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(QueryBackupData)));
            Marshal.StructureToPtr(queryBackupData, queryDataPointer, false);

            try
            {
                // PerformQuery ends the query before returning, so the finally block frees both
                // blocks only after the native side is done with them.
                response = PerformQuery<QryRespBackupData>(tsmSessionHandle, QueryType.Backup, queryDataPointer)
                    .ConvertAll(item => new QueryResponseBackupData(item.objName, item.copyGroup, item.objId, item.objState, item.insDate));
            }
            finally
            {
                Marshal.FreeHGlobal(objPointer);
                Marshal.FreeHGlobal(queryDataPointer);
            }

            return response;
        }

        /// <summary>
        /// Query the archive objects whose high and low names match, oldest first
        /// </summary>
        internal static List<QryRespArchiveData> GetArchiveMetadata(TsmSessionHandle tsmSessionHandle, string highlevel, string lowlevel)
        {
            // The name block is made first so its address can be stored in the query struct; only
            // File objects are searched.
            IntPtr objPointer = ToNative(new ObjectNameTSM { fs = TSMConstants.FilespaceName, hl = highlevel, ll = lowlevel, objType = (byte)TsmObjectType.File });
            IntPtr queryDataPointer = ToNative(new QueryArchiveData { stVersion = 1, objName = objPointer });
            try
            {
                return PerformQuery<QryRespArchiveData>(tsmSessionHandle, QueryType.Archive, queryDataPointer);
            }
            finally
            {
                Marshal.FreeHGlobal(objPointer);
                Marshal.FreeHGlobal(queryDataPointer);
            }
        }
        
        /// <summary>
        /// Copies a struct to native memory, which the caller frees with FreeHGlobal.
        /// </summary>
        private static IntPtr ToNative(object structure)
        {
            // Marshal.SizeOf on the boxed struct gives the unmanaged size of its runtime type, so
            // this one helper serves both ObjectNameTSM and QueryArchiveData.
            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(structure));
            Marshal.StructureToPtr(structure, pointer, false);
            return pointer;
        }

        /// <summary>
        /// Runs a query whose buffer the caller built and frees, returning one T per complete
        /// response.
        /// </summary>
        private static List<T> PerformQuery<T>(TsmSessionHandle tsmSessionHandle, QueryType queryType,
            IntPtr queryBuffer)
        {
            var response = new List<T>();

            // Both helpers must map the query type to the same struct, since one fills the buffer
            // and the other sizes it and reads it back.
            object queryResponseDataObject = GetQueryResponseDataObject(queryType);
            Type queryResponseDataType = GetQueryResponseDataType(queryType);

            NativeWrappers.BeginQuery(tsmSessionHandle, queryType, queryBuffer);

            // Allocated with AllocCoTaskMem, so it is released with the matching FreeCoTaskMem
            // below rather than FreeHGlobal.
            var ptrQueryResponseBuffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(queryResponseDataType));
            Marshal.StructureToPtr(queryResponseDataObject, ptrQueryResponseBuffer, false);

            //create datablock struct (output depend on queryType)
            var datablk = new DataBlk { stVersion = NativeMethods.DataBlockVersion };
            datablk.bufferLen = (uint)Marshal.SizeOf(queryResponseDataType); //set buffer length (struct lenght)                
            datablk.bufferPtr = ptrQueryResponseBuffer;

            short tsmReturnCode = (short)DSMRC.DSM_RC_QUERY_MORE_DATA;
            try
            {
                while (tsmReturnCode == (short)DSMRC.DSM_RC_QUERY_MORE_DATA)
                {
                    // Worked case: three matches give 2200, 2200, 2200 and then 121, so three
                    // responses are added and the 121 ends the loop through continue; an immediate
                    // DSM_RC_NO_MATCH yields an empty list, and a 0 adds one response and ends it.
                    tsmReturnCode = NativeWrappers.GetNextQueryObject(tsmSessionHandle, ref datablk);
                    if (tsmReturnCode == (short)DSMRC.DSM_RC_MORE_DATA || tsmReturnCode == (short)DSMRC.DSM_RC_NO_MATCH)
                    {
                        continue;
                    }

                    // T must be the response type mapped to the query type below.
                    response.Add((T)Marshal.PtrToStructure(ptrQueryResponseBuffer, queryResponseDataType));
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptrQueryResponseBuffer);
            }

            // Reached only when the loop finishes without an exception; the list holds managed
            // copies, so the freed buffer is no longer needed.
            NativeWrappers.EndQuery(tsmSessionHandle);

            return response;
        }

        /// <summary>
        /// Each response struct gets its stVersion before being copied into the buffer; any other
        /// query type yields null here and in GetQueryResponseDataType.
        /// </summary>
        private static object GetQueryResponseDataObject(QueryType queryType)
        {
            switch (queryType)
            {
                case QueryType.Backup:
                    return new QryRespBackupData { stVersion = NativeMethods.QryRespBackupDataVersion };
                case QueryType.Archive:
                    return new QryRespArchiveData { stVersion = 3 };
                case QueryType.Filespace:
                    return new QueryResponseFilespaceData { stVersion = NativeMethods.QueryResponseFilespaceDataVersion };
                default:
                    return null;
            }
        }

        private static Type GetQueryResponseDataType(QueryType queryType)
        {
            switch (queryType)
            {
                case QueryType.Backup:
                    return typeof(QryRespBackupData);
                case QueryType.Archive:
                    return typeof(QryRespArchiveData);
                case QueryType.Filespace:
                    return typeof(QueryResponseFilespaceData);
                default:
                    return null;
            }
        }
    }
}

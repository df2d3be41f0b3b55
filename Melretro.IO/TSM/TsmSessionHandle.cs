using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Melretro.SQLsafe.Shared;

namespace Melretro.IO.TSM
{
    /// <summary>
    /// Represents a native TSM session from the Tivoli Windows API library, tsmapi64.dll.  This type guarantees
    /// that all constructed handles will be eventually cleaned up, no matter what happens in the outside world.
    /// </summary>
    public sealed class TsmSessionHandle : SafeHandle
    {
        private TsmSessionHandle()
            : base(IntPtr.Zero, true)
        {

        }

        /// <summary>
        /// The native session id is a uint and is stored as an IntPtr; zero means invalid.
        /// </summary>
        internal TsmSessionHandle(uint sessionHandle, TsmSessionInfo sessionInfo)
            : base(IntPtr.Zero, true)
        {
            handle = new IntPtr(sessionHandle);
            this.sessionInfo = sessionInfo;
        }

        public override bool IsInvalid
        {
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), PrePrepareMethod]
            get
            {
                // Locked together with ReleaseHandle, so a concurrent release cannot be seen half
                // done.
                lock (sync)
                {
                    return handle == IntPtr.Zero;
                }
            }
        }

        public TsmSessionInfo Info
        {
            get { return sessionInfo; }
        }

        /// <summary>
        /// Runs in a constrained region; it returns false instead of throwing, and the session then
        /// stays open on the server.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), PrePrepareMethod]
        protected override bool ReleaseHandle()
        {
            lock (sync)
            {
                try
                {
                    if (!IsInvalid)
                    {
                        // Only calls TsmTerminate on a handle that is not zero, so a second
                        // release does not terminate twice.
                        NativeMethods.TsmTerminate((uint) handle.ToInt32());
                    }
                    return true;
                }
                catch (Exception)
                {
                    // this isn't a problem except that the session leaks
                    return false;
                }
                finally
                {
                    // Cleared even if TsmTerminate throws, so the release is never attempted
                    // again.
                    handle = IntPtr.Zero; // idempotent, so no need for interlock
                }
            }
        }

        public override string ToString()
        {
            lock (sync)
            {
                return handle.ToString();
            }
        }

        /// <summary>
        /// Extracts the underlying unmanaged handle to the TSM session.  
        /// </summary>
        /// <param name="handle">the handle from which to extract the value</param>
        /// <returns>the underlying unmanaged TSM session handle</returns>
        /// <exception cref="ArgumentNullException"><paramref name="handle"/> is <b>null</b></exception>
        /// <exception cref="ObjectDisposedException"><paramref name="handle"/> has been disposed or its handle has been released</exception>
        public static implicit operator uint(TsmSessionHandle handle)
        {
            ArgumentHelper.AssertNotNull(handle, "handle");

            lock (handle.sync)
            {
                if (handle.IsClosed)
                {
                    throw new ObjectDisposedException("TsmSessionHandle");
                }

                return (uint) handle.handle.ToInt32();
            }
        }

        public string ClientNode
        {
            get { return sessionInfo.id; }
        }

        public string TcpServerAddress
        {
            get { return sessionInfo.serverHost; }
        }

        public ushort TcpPort
        {
            get { return sessionInfo.serverPort; }
        }

        private readonly TsmSessionInfo sessionInfo;
        private readonly object sync = new object();
    }
}

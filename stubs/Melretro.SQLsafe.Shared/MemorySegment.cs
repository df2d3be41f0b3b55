// Stand-in for Melretro.SQLsafe.Shared, another product's shared assembly that can't be had here:
// only the members that Melretro.IO calls.
using System;
using System.Runtime.InteropServices;

namespace Melretro.SQLsafe.Shared
{
    /// <summary>
    /// A block of memory that native code can read and write through <see cref="Ptr"/> until it is disposed.
    /// </summary>
    public abstract class MemorySegment : IDisposable
    {
        public abstract IntPtr Ptr { get; }

        public abstract void Dispose();
    }

    /// <summary>
    /// A managed array pinned in place, so its address stays valid until Dispose.
    /// </summary>
    public sealed class PinnedMemorySegment : MemorySegment
    {
        private readonly byte[] buffer;
        private GCHandle pin;

        public PinnedMemorySegment(byte[] buffer)
        {
            this.buffer = buffer;
            pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        }

        public byte[] Buffer
        {
            get { return buffer; }
        }

        public override IntPtr Ptr
        {
            get { return pin.AddrOfPinnedObject(); }
        }

        public override void Dispose()
        {
            if (pin.IsAllocated)
                pin.Free();
        }
    }

    /// <summary>
    /// Hands out pinned buffers of the size asked for.
    /// </summary>
    public sealed class ManagedBufferPool
    {
        public static readonly ManagedBufferPool Default = new ManagedBufferPool();

        public PinnedMemorySegment GetPinnedBuffer(int size)
        {
            return new PinnedMemorySegment(new byte[size]);
        }
    }
}

/*
 * Keeps a pool of reusable buffers, all created with the same size and filled to the queue's
 * capacity at construction, so producers Dequeue a buffer and hand it back through Enqueue, which
 * clears it before queueing.
 */
using System.Collections.Generic;

namespace Melretro.IO
{
    internal sealed class BufferPool : MultiThreadedQueue<BufferWrapper>
    {
        private readonly int bufferSize;

        internal int BufferSize
        {
            get { return bufferSize; }
        }

        internal BufferPool(int queueMaxSize, int bufferSize)
            : base(queueMaxSize)
        {
            this.bufferSize = bufferSize;
            Initialize();
        }

        private void Initialize()
        {
            for (int i = 0; i < MaxQueueSize; i++)
            {
                BufferWrapper buffer = new BufferWrapper(bufferSize);
                Queue.Enqueue(buffer);
            }
        }

        public override void Enqueue(BufferWrapper bufferWrapper)
        {
            bufferWrapper.Clear();
            base.Enqueue(bufferWrapper);
        }

        public override void Reset()
        {
            lock (QueueLock)
            {
                // Both steps run under one hold of the lock, so no thread can dequeue from the
                // pool between the clear and the refill.
                base.Reset();
                Initialize();
            }
        }
    }
}

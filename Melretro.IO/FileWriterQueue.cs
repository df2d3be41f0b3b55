/*
 * Bounded buffer queue whose Enqueue admits buffers only in Ordinal order, so producers may finish
 * out of order while the consumer still receives 0, 1, 2 for each file.
 */
using System.Collections.Generic;
using System.Threading;

namespace Melretro.IO
{
    internal sealed class FileWriterQueue : MultiThreadedQueue<BufferWrapper>
    {
        private long lastOrdinalEnqueued = -1;

        internal FileWriterQueue(int queueMaxSize)
            : base(queueMaxSize)
        {}

        public override void Enqueue(BufferWrapper bufferWrapper)
        {
            lock (QueueLock)
            {
                WaitForConsumerToDequeue();

                // Example: after Ordinal 4, a buffer with Ordinal 6 waits, releasing the lock,
                // until 5 is queued; an end-of-file buffer resets the count to -1, so the next
                // file restarts at 0.
                while (((lastOrdinalEnqueued == -1) && (bufferWrapper.Ordinal > 0))
                    || ((bufferWrapper.Ordinal != lastOrdinalEnqueued + 1)))
                {
                    Monitor.Wait(QueueLock, EnqueueWaitTimeout);
                }

                if (bufferWrapper.FileMetadata.EndOfFile)
                    lastOrdinalEnqueued = -1;
                else
                    lastOrdinalEnqueued = bufferWrapper.Ordinal;

                Queue.Enqueue(bufferWrapper);
                Monitor.Pulse(QueueLock);
            }
        }
    }
}

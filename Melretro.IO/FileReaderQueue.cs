/*
 * Bounded blocking queue of buffers with only the base behavior.
 */
namespace Melretro.IO
{
    internal sealed class FileReaderQueue : MultiThreadedQueue<BufferWrapper>
    {
        internal FileReaderQueue(int queueMaxSize)
            : base(queueMaxSize)
        {}
    }
}

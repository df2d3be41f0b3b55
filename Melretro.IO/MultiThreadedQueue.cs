namespace Melretro.IO
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>This class represents a multi-threaded queue that supports enqueueing objects in one thread
    /// and dequeueing objects in a separate thread. When the queue reaches full capacity, enqueueing objects
    /// is blocked until an object is dequeued. When the queue is empty, dequeueing objects is blocked until
    /// an object is enqueued.
    /// </summary>
    /// <typeparam name="T">The type of object being stored in the queue.</typeparam>
    public abstract class MultiThreadedQueue<T>
    {
        #region Fields (8)

        private readonly object queueLock = new object();
        private readonly Queue<T> queue;
        private readonly int maxQueueSize;
        /// <summary>
        /// Both waits time out after 100 ms so the loops recheck the stopped flags, whose setters
        /// lock but never pulse.
        /// </summary>
        private readonly TimeSpan enqueueWaitTimeout = TimeSpan.FromMilliseconds(QueueWaitTimeoutMillis);
        private readonly TimeSpan dequeueWaitTimeout = TimeSpan.FromMilliseconds(QueueWaitTimeoutMillis);
        private const int QueueWaitTimeoutMillis = 100;

        private bool producerThreadStopped = false;
        private bool consumerThreadStopped = false;

        /// <summary>
        /// Incremented once per timed wait in the two loops; Reset leaves them unchanged.
        /// </summary>
        private long numDequeueWaits = 0;
        private long numEnqueueWaits = 0;

        #endregion Fields

        #region Properties (8)

        /// <summary>
        /// Gets the queue.
        /// </summary>
        /// <value>The queue.</value>
        protected Queue<T> Queue
        {
            get { return queue; }
        }

        /// <summary>
        /// Gets the queue lock.
        /// </summary>
        /// <value>The queue lock.</value>
        protected object QueueLock
        {
            get { return queueLock; }
        }

        /// <summary>
        /// Gets the maximum size of the queue.
        /// </summary>
        /// <value>The maximum size of the queue.</value>
        protected int MaxQueueSize
        {
            get { return maxQueueSize; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the producer thread is stopped.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the producer thread is stopped; otherwise, <c>false</c>.
        /// </value>
        /// <remarks> This is required to break out of an infinite loop
        /// were waiting for the queue to be dequeued by the now dead consumer thread.</remarks>
        public bool ProducerThreadStopped
        {
            get { lock (queueLock) { return producerThreadStopped; } }
            set { lock (queueLock) { producerThreadStopped = value; } }
        }

        /// <summary>Gets or sets a value indicating whether the consumer thread is stopped.</summary>
        /// <value>
        ///     <c>true</c> if the consumer thread is stopped; otherwise, <c>false</c>.
        /// </value>
        /// <remarks> This is required to break out of an infinite loop
        /// were waiting for the queue not to be full even though the now dead consumer thread will never dequeue it.</remarks>
        public bool ConsumerThreadStopped
        {
            get { lock (queueLock) { return consumerThreadStopped; } }
            set { lock (queueLock) { consumerThreadStopped = value; } }
        }

        /// <summary>Gets the num dequeue waits.</summary>
        /// <value>The num dequeue waits.</value>
        public long NumDequeueWaits
        {
            get { return numDequeueWaits; }
        }

        /// <summary>Gets the num enqueue waits.</summary>
        /// <value>The num enqueue waits.</value>
        public long NumEnqueueWaits
        {
            get { return numEnqueueWaits; }
        }

        #endregion Properties

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiThreadedQueue&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="maxQueueSize">Maximum size of the queue.</param>
        protected MultiThreadedQueue(int maxQueueSize)
        {
            this.maxQueueSize = maxQueueSize;
            // maxQueueSize is also where Enqueue blocks: with zero, every Enqueue waits until
            // ConsumerThreadStopped is set.
            this.queue = new Queue<T>(maxQueueSize);
        }

        #endregion Constructors

        #region Methods (5)

        /// <summary>Removes and returns the item at the beginning of the queue.</summary>
        /// <returns>The item removed from the beginning of the queue.</returns>
        public virtual T Dequeue()
        {
            lock (queueLock)
            {
                // Items left after the producer stops are still handed out; default(T) is returned
                // only once the queue is empty, so callers treat it as end of data.
                while (queue.Count == 0)
                {
                    if (!producerThreadStopped)
                    {
                        numDequeueWaits++;
                        Monitor.Wait(queueLock, enqueueWaitTimeout);
                    }
                    else
                        return default(T); //End of file: break out of the while loop.
                }
                T dequeue = queue.Dequeue();
                // Wakes one waiter, such as a producer blocked on a full queue.
                Monitor.Pulse(queueLock);
                return dequeue;
            }
        }

        /// <summary>
        /// Adds an object to the end of the queue.
        /// </summary>
        /// <param name="enqueuedObject">The object to the added to the end of the queue.</param>
        public virtual void Enqueue(T enqueuedObject)
        {
            lock (queueLock)
            {
                // Returns at once if not full; if the consumer stopped, the item is added anyway
                // and Count can exceed maxQueueSize.
                WaitForConsumerToDequeue();

                queue.Enqueue(enqueuedObject);
                // Wakes a consumer waiting on an empty queue.
                Monitor.Pulse(queueLock);
            }
        }

        /// <summary>
        /// Gets the number of items currently in the queue.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                lock (queueLock)
                {
                    return queue.Count;
                }
            }
        }

        /// <summary>
        /// Gets enqueue wait timeout.
        /// </summary>
        /// <value>The enqueue wait timeout.</value>
        protected TimeSpan EnqueueWaitTimeout
        {
            get { return enqueueWaitTimeout; }
        }

        /// <summary>Resets the queue back to its initial state.</summary>
        public virtual void Reset()
        {
            lock (queueLock)
            {
                // Clears the stop flags as well as the items so the queue can serve another run.
                producerThreadStopped = false;
                consumerThreadStopped = false;
                queue.Clear();
            }
        }

        /// <summary>Waits for the consumer to dequeue one the queue is full.</summary>
        protected void WaitForConsumerToDequeue()
        {
            // Caller must hold queueLock, as Monitor.Wait throws SynchronizationLockException
            // otherwise; each wait releases the lock so Dequeue can run.
            while (queue.Count == maxQueueSize)
            {
                if (!consumerThreadStopped)
                {
                    numEnqueueWaits++;
                    Monitor.Wait(queueLock, dequeueWaitTimeout);
                }
                else
                    return; //Exception thrown: break out of the while loop.
            }
        }

        #endregion Methods
    }
}

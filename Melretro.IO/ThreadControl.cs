/*
 * Base for pipeline workers that keeps a two-flag run state under one lock: Stop only raises
 * stopping, while the worker itself moves between running and stopped through SetRunning and
 * SetStopped, each of which also clears stopping.
 */
using System;

namespace Melretro.IO
{
    internal abstract class ThreadControl
    {
        private readonly object stopLock = new object();

        private readonly ThreadMonitor threadMonitor;

        private bool stopping;
        /// <summary>
        /// Starts true, so an instance reads as Stopped until SetRunning is called.
        /// </summary>
        private bool stopped = true;

        protected ThreadMonitor ThreadMonitor
        {
            get { return threadMonitor; }
        }

        internal bool Stopped
        {
            get { lock (stopLock) { return stopped; } }
        }

        protected bool Stopping
        {
            get { lock (stopLock) { return stopping; } }
        }

        internal ThreadControl(ThreadMonitor threadMonitor)
        {
            this.threadMonitor = threadMonitor;
        }

        /// <summary>Flags a BackgroundThread instance to stop.</summary>
        internal virtual void Stop()
        {
            lock (stopLock)
            {
                stopping = true;
            }
        }

        protected void SetRunning()
        {
            lock (stopLock)
            {
                stopped = false;
                stopping = false;
            }
        }

        protected virtual void SetStopped()
        {
            lock (stopLock)
            {
                stopped = true;
                stopping = false;
            }
        }
    }
}

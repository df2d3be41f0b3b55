/*
 * Keeps one reusable TsmSession per key in the process-wide MemoryCache and decides what happens
 * to a session once it leaves the cache. Add stores a session for ten minutes from the moment it
 * is added. When the entry expires or is removed, the removal callback or Remove closes an idle
 * session and hands one still in use to GarbageSession. GarbageSession runs a background thread
 * that, once a minute, closes queued sessions no longer in use and drops disposed ones. Get and
 * Add share one lock and Remove takes another; both classes are reached only through their static
 * singleton instances.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using Melretro.IO.TSM;

namespace Brabefen.StoragePoint.TivoliStorage.ICRUDConnector
{
    public class CacheTsm
    {
        /// <summary>
        /// Created once, when the type is first used; the private constructor means no second
        /// instance can be built over the same MemoryCache.Default.
        /// </summary>
        private static readonly CacheTsm cacheTsmInstance = new CacheTsm();
        private CacheTsm()
        {
            // MemoryCache.Default is shared by the whole process, so the keys stored here sit
            // beside any entries other code puts there.
            cacheSessions = MemoryCache.Default;

            // One policy object serves every Add, and its callback runs when an entry leaves the
            // cache for any reason, whether expiry or an explicit Remove.
            policy = new CacheItemPolicy();
            policy.RemovedCallback += SessionExpiredCallback;

        }

        public static CacheTsm CacheTsmInstance
        {
            get
            {
                return CacheTsm.cacheTsmInstance;
            }
        }

        private MemoryCache cacheSessions = null;

        private CacheItemPolicy policy = null;

        private static object synchronizateDelete = new object();
        private static object synchronizatedMemoryCache = new object();

        /// <summary>
        /// Returns the cached session, or null when the key is absent; a stored value that is not a
        /// TsmSession also comes back as null because of the as cast.
        /// </summary>
        public TsmSession Get(string key)
        {
            try
            {
                Monitor.Enter(synchronizatedMemoryCache);
                if (this.Contains(key))
                {

                    return cacheSessions.Get(key) as TsmSession;

                }
                return null;

            }
            finally
            {
                Monitor.Exit(synchronizatedMemoryCache);
                
            }

        }

        public void Add(string key, TsmSession cacheNewSession)
        {
            try
            {
                Monitor.Enter(synchronizatedMemoryCache);
                // The shared policy is stamped just before each Add, so an entry lives ten minutes
                // from when it was added no matter how often Get reads it.
                this.policy.AbsoluteExpiration = System.DateTimeOffset.Now.AddMinutes(10);

                // If the key is already present, MemoryCache.Add keeps the old entry and returns
                // false, and that result is not checked here.
                this.cacheSessions.Add(key, cacheNewSession, this.policy);

            }
            finally
            {
                Monitor.Exit(synchronizatedMemoryCache);
                
            }
            
        }


        public bool Contains(string key)
        {
            return cacheSessions.Contains(key);

        }

        /// <summary>
        /// Takes the entry out of the cache and frees its session: an idle session is closed at
        /// once, one still in use is queued for the background sweep, and one already disposed is
        /// left alone.
        /// </summary>
        public void Remove(string key)
        {
            try
            {
                Monitor.Enter(synchronizateDelete);
                if (cacheSessions.Contains(key))
                {
                    TsmSession session = cacheSessions.Remove(key) as TsmSession;
                    // The entry may have expired since Contains, which takes no lock of this class.
                    if (session == null)
                        return;
                    if (!session.isDisposed && !session.SessionInUse)
                    {
                        session.Close();
                    }
                    //Very important path queue it later.
                    else if (!session.isDisposed && session.SessionInUse)
                    {
                        GarbageSession.Instance.AddTsmSession(session);
                    }

                }

            }
            finally
            {
                Monitor.Exit(synchronizateDelete);
               
            }
            
        }

        /// <summary>
        /// Runs on the cache's own removal path, so expired entries are closed or queued just as in
        /// Remove; the hard cast assumes the entry holds a TsmSession.
        /// </summary>
        private void SessionExpiredCallback(CacheEntryRemovedArguments arguments)
        {
            TsmSession session = (TsmSession)arguments.CacheItem.Value;
            if (!session.isDisposed && !session.SessionInUse)
                session.Close();
            //Very important path queue it later.
            else if (!session.isDisposed && session.SessionInUse)
                GarbageSession.Instance.AddTsmSession(session);
        }

        public void CleanUpAllSession()
        {

            // The keys are copied to a list first because Remove changes the cache during the
            // loop. The list holds every key in MemoryCache.Default, and Remove skips an entry
            // whose value is not a TsmSession.
            List<string> allKey = this.cacheSessions.Select(kvp => kvp.Key).ToList();
            foreach (var key in allKey)
            {
                this.Remove(key);
            }

        }

    }
    /// <summary>
    /// Holds sessions that were still in use when they left the cache, until the background sweep
    /// can close them.
    /// </summary>
    public sealed class GarbageSession
    {
        private static readonly GarbageSession instance = new GarbageSession();
        /// <summary>
        /// The list also serves as the lock object shared by AddTsmSession and the sweep.
        /// </summary>
        public List<TsmSession> sessions = new List<TsmSession>();
        private GarbageSession()
        {            
            // The sweep thread starts when the singleton is created, and as a background thread it
            // does not keep the process alive.
            var someThread = new Thread(CleanUpUnUsedSession);
            someThread.IsBackground = true;
            someThread.Start();
        }

        public static GarbageSession Instance
        {
            get
            {
                return GarbageSession.instance;
            }
        }

        public void AddTsmSession(TsmSession session)
        {
            lock (sessions)
            {
                this.sessions.Add(session);
            }

        }

        /// <summary>
        /// Loops forever: once a minute it closes each queued session that is neither in use nor
        /// disposed, then drops those now reporting isDisposed. A session still in use stays for a
        /// later pass, and any exception is swallowed so the loop keeps going.
        /// </summary>
        public void CleanUpUnUsedSession()
        {
            while (true)
            {
                Thread.Sleep(System.TimeSpan.FromMinutes(1));
                try
                {
                    // Request threads add to the list while this pass runs over it.
                    lock (sessions)
                    {
                        if (sessions.Count > 0)
                        {
                            foreach (var item in sessions)
                            {
                                if (!item.SessionInUse && !item.isDisposed)
                                {
                                    item.Close();
                                }
                            }
                            this.sessions.RemoveAll((s) => s.isDisposed == true);
                        }
                    }
                }
                catch
                {
                }
            }

        }

    }




}

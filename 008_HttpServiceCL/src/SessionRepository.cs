/*
 * Process-wide store of sessions, kept in a MemoryCache and reached through the single Instance.
 * Each entry expires 30 minutes after it was last added or updated. Add and Update fire their
 * events on the thread pool, so callers return before handlers run.
 */
using System;
using HttpServiceCL.Models;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace HttpServiceCL
{
    public sealed class SessionRepository
    {
        // singleton pattern
        public static SessionRepository Instance { get { return instance; } }

        // memebers
        public EventHandler<Session> OnSessionAdded;
        public EventHandler<Session> OnSessionUpdated;
        private MemoryCache cache;

        // construction
        private SessionRepository()
        {
            this.cache = new MemoryCache(GetType().ToString());
        }

        // operations
        public void Add(Session model)
        {
            // MemoryCache.Add leaves an existing entry with the same Id in place, so adding a
            // duplicate keeps the old session. The event still fires.
            this.cache.Add(new CacheItem(model.Id, model), new CacheItemPolicy() { AbsoluteExpiration = DateTime.Now.AddMinutes(30) });
            var handler = this.OnSessionAdded;
            if (handler != null)
            {
                Task.Run(() => handler(this, model));
            }
        }

        public void Update(Session model)
        {
            // Set overwrites or inserts, and the new policy restarts the 30-minute expiry.
            this.cache.Set(model.Id, model, new CacheItemPolicy() { AbsoluteExpiration = DateTime.Now.AddMinutes(30) });
            var handler = this.OnSessionUpdated;
            if (handler != null)
            {
                Task.Run(() => handler(this, model));
            }
        }

        public Session Get(string id)
        {
            var obj = this.cache.Get(id);
            // Missing or expired ids, and any object that is not a Session, yield null.
            return obj != null ? obj as Session : null;
        }

        // fields
        private static readonly SessionRepository instance = new SessionRepository();
    }
}

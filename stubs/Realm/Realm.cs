// Stands in for Realm's Realm class: a handle on the store of one database file (shared by all handles on that path).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Realms
{
    public sealed class Realm : IDisposable
    {
        private readonly RealmStore _store;

        private Realm(RealmStore store)
        {
            _store = store;
        }

        public static Realm GetInstance(RealmConfigurationBase config = null)
        {
            config = config ?? new RealmConfiguration();
            return new Realm(RealmStore.Open(config.DatabasePath));
        }

        /// <summary>The stored objects themselves, read when the query runs; changing them inside a write changes the store.</summary>
        public IQueryable<T> All<T>() where T : RealmObject
        {
            return new LiveObjects<T>(_store).AsQueryable();
        }

        public T Find<T>(string primaryKey) where T : RealmObject
        {
            return (T)_store.Find(typeof(T), primaryKey);
        }

        public T Find<T>(long? primaryKey) where T : RealmObject
        {
            return (T)_store.Find(typeof(T), primaryKey);
        }

        /// <summary>
        /// Adds obj (and the objects it links to) to the store. An existing primary key throws,
        /// unless update is true: then obj's values are copied onto the stored object, which is returned.
        /// </summary>
        public T Add<T>(T obj, bool update = false) where T : RealmObject
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            return (T)_store.Add(obj, update);
        }

        public void RemoveAll<T>() where T : RealmObject
        {
            _store.RemoveAll(typeof(T));
        }

        /// <summary>Runs the action as one transaction: committed to the file, or on an exception undone and rethrown.</summary>
        public void Write(Action action)
        {
            _store.Write(action);
        }

        public Task WriteAsync(Action<Realm> action)
        {
            try
            {
                _store.Write(() => action(this));
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        public void Dispose()
        {
        }

        private sealed class LiveObjects<T> : IEnumerable<T> where T : RealmObject
        {
            private readonly RealmStore _store;

            public LiveObjects(RealmStore store)
            {
                _store = store;
            }

            public IEnumerator<T> GetEnumerator() => _store.Snapshot(typeof(T)).Cast<T>().GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}

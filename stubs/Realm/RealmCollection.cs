// Stands in for Realm's IRealmCollection and AsRealmCollection(): a live, indexable view of a query.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Realms
{
    public interface IRealmCollection<out T> : IReadOnlyList<T>
    {
    }

    public static class CollectionExtensions
    {
        public static IRealmCollection<T> AsRealmCollection<T>(this IQueryable<T> query) where T : RealmObject
        {
            return new RealmResults<T>(query);
        }
    }

    /// <summary>Each Count, index or enumeration runs the query again, so it sees the store as it is.</summary>
    internal sealed class RealmResults<T> : IRealmCollection<T>
    {
        private readonly IQueryable<T> _query;

        public RealmResults(IQueryable<T> query)
        {
            _query = query;
        }

        public int Count => _query.Count();

        public T this[int index] => _query.ToList()[index];

        public IEnumerator<T> GetEnumerator() => _query.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

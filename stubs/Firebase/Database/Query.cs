// Stand-in for Firebase's Firebase.Database.Query: a read of the node at a path, or of the children that a query
// picks (OrderByChild, then EqualTo/StartAt/EndAt and LimitToFirst/LimitToLast), in Firebase's order of values:
// missing, false, true, numbers, strings, objects; equal values by key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Firebase.Database
{
    public class Query
    {
        internal readonly FirebaseDatabase database;
        internal readonly string[] path;
        string orderByChild;
        object equalTo;
        object startAt;
        object endAt;
        int limitToFirst;
        int limitToLast;

        internal Query(FirebaseDatabase database, string[] path)
        {
            this.database = database;
            this.path = path;
        }

        internal string Key
        {
            get { return path.Length == 0 ? null : path[path.Length - 1]; }
        }

        Query With(Action<Query> change)
        {
            var query = new Query(database, path)
            {
                orderByChild = orderByChild,
                equalTo = equalTo,
                startAt = startAt,
                endAt = endAt,
                limitToFirst = limitToFirst,
                limitToLast = limitToLast,
            };
            change(query);
            return query;
        }

        public Query OrderByChild(string childPath)
        {
            return With(q => q.orderByChild = childPath);
        }

        public Query EqualTo(string value)
        {
            return With(q => q.equalTo = value);
        }

        public Query StartAt(double value)
        {
            return With(q => q.startAt = value);
        }

        public Query EndAt(double value)
        {
            return With(q => q.endAt = value);
        }

        public Query LimitToFirst(int limit)
        {
            return With(q => q.limitToFirst = limit);
        }

        public Query LimitToLast(int limit)
        {
            return With(q => q.limitToLast = limit);
        }

        /// <summary>
        /// Completes at once with a copy of the stored tree, unlike Firebase, which finishes later
        /// after a server or cache read; the filters and limits here apply only after OrderByChild,
        /// whereas Firebase applies limits without it, in key order.
        /// </summary>
        public Task<DataSnapshot> GetValueAsync()
        {
            object node = database.Get(path);
            if (orderByChild != null) node = Pick(node as Dictionary<string, object>);
            return Task.FromResult(new DataSnapshot(Key, JsonTree.Clone(node)));
        }

        Dictionary<string, object> Pick(Dictionary<string, object> children)
        {
            if (children == null) return null;
            List<string> keys = children.Keys.Where(k =>
            {
                object value = OrderValue(children[k]);
                return (equalTo == null || Compare(value, equalTo) == 0)
                    && (startAt == null || Compare(value, startAt) >= 0)
                    && (endAt == null || Compare(value, endAt) <= 0);
            }).ToList();
            keys.Sort((a, b) =>
            {
                int order = Compare(OrderValue(children[a]), OrderValue(children[b]));
                return order != 0 ? order : JsonTree.CompareKeys(a, b);
            });
            if (limitToFirst > 0) keys = keys.Take(limitToFirst).ToList();
            if (limitToLast > 0) keys = keys.Skip(Math.Max(0, keys.Count - limitToLast)).ToList();
            if (keys.Count == 0) return null;
            var picked = new Dictionary<string, object>();
            foreach (string key in keys) picked[key] = children[key];
            return picked;
        }

        object OrderValue(object child)
        {
            foreach (string key in orderByChild.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!(child is Dictionary<string, object> node) || !node.TryGetValue(key, out child)) return null;
            }
            return child;
        }

        static int Rank(object value)
        {
            switch (value)
            {
                case null: return 0;
                case bool b: return b ? 2 : 1;
                case long _:
                case double _: return 3;
                case string _: return 4;
                default: return 5;
            }
        }

        static int Compare(object a, object b)
        {
            int rank = Rank(a).CompareTo(Rank(b));
            if (rank != 0) return rank;
            if (Rank(a) == 3) return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            if (Rank(a) == 4) return string.CompareOrdinal((string)a, (string)b);
            return 0;
        }
    }
}

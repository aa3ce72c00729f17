// Stands in for the Firebase Realtime Database (Firebase.Database): one in-memory JSON tree shared by the
// process (FirebaseDatabase.DefaultInstance), read and written through references and queries with Firebase's
// rules: numbers are stored as long (whole) or double, objects as children, lists as children "0", "1"...,
// null removes a value and a parent left empty goes with it; keys read in Firebase key order (whole numbers
// first, then text); OrderByValue sorts null, false, true, numbers, text, objects, ties by key.
// Tasks are already complete; a run or a test seeds and reads the tree through RootReference.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        internal readonly object Lock = new object();
        // null, or a value: Dictionary<string, object> (never empty), long, double, string, bool.
        internal object Root;

        public DatabaseReference RootReference => new DatabaseReference(this, new string[0]);

        internal object Get(string[] path)
        {
            object node = Root;
            foreach (string key in path)
            {
                if (!(node is Dictionary<string, object> children) || !children.TryGetValue(key, out node)) return null;
            }
            return node;
        }

        internal void Set(string[] path, object value)
        {
            value = Normalize(value);
            if (path.Length == 0) { Root = value; return; }
            Root = SetIn(Root, path, 0, value);
        }

        static object SetIn(object node, string[] path, int at, object value)
        {
            var children = node as Dictionary<string, object> ?? new Dictionary<string, object>();
            string key = path[at];
            object child = at == path.Length - 1
                ? value
                : SetIn(children.TryGetValue(key, out object old) ? old : null, path, at + 1, value);
            if (child == null) children.Remove(key);
            else children[key] = child;
            return children.Count == 0 ? null : children;
        }

        static object Normalize(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return s;
                case bool b: return b;
                case char c: return c.ToString();
                case sbyte or byte or short or ushort or int or uint or long: return Convert.ToInt64(value);
                case ulong u: return u <= long.MaxValue ? (object)(long)u : (double)u;
                case float or double or decimal:
                    double d = Convert.ToDouble(value);
                    return Math.Floor(d) == d && Math.Abs(d) < 9.2e18 ? (object)(long)d : d;
                case IDictionary dict:
                {
                    var children = new Dictionary<string, object>();
                    foreach (DictionaryEntry entry in dict)
                    {
                        object child = Normalize(entry.Value);
                        if (child != null) children[entry.Key.ToString()] = child;
                    }
                    return children.Count == 0 ? null : children;
                }
                case IEnumerable list:
                {
                    var children = new Dictionary<string, object>();
                    int i = 0;
                    foreach (object item in list)
                    {
                        object child = Normalize(item);
                        if (child != null) children[i.ToString()] = child;
                        i++;
                    }
                    return children.Count == 0 ? null : children;
                }
                default:
                    throw new ArgumentException("Invalid data type for the database: " + value.GetType());
            }
        }

        internal static string[] Split(string path) =>
            (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
    }

    public class Query
    {
        internal readonly FirebaseDatabase Database;
        internal readonly string[] Path;
        bool byValue;
        bool hasStart, hasEnd;
        double start, end;
        int limitFirst, limitLast;

        internal Query(FirebaseDatabase database, string[] path)
        {
            Database = database;
            Path = path;
        }

        Query With(Action<Query> change)
        {
            var q = (Query)MemberwiseClone();
            change(q);
            return q;
        }

        public Query OrderByValue() => With(q => q.byValue = true);
        public Query StartAt(double value) => With(q => { q.hasStart = true; q.start = value; });
        public Query EndAt(double value) => With(q => { q.hasEnd = true; q.end = value; });
        public Query LimitToFirst(int limit) => With(q => { q.limitFirst = limit; q.limitLast = 0; });
        public Query LimitToLast(int limit) => With(q => { q.limitLast = limit; q.limitFirst = 0; });

        /// <summary>
        /// Here the snapshot is read and the task completed before this returns, so continuations
        /// see the data at once; the Firebase SDK completes this task later, after the server
        /// answers.
        /// </summary>
        public Task<DataSnapshot> GetValueAsync()
        {
            lock (Database.Lock)
            {
                string key = Path.Length == 0 ? null : Path[Path.Length - 1];
                object node = DataSnapshot.Copy(Database.Get(Path));
                if (!IsFiltered) return Task.FromResult(new DataSnapshot(key, node, null));

                var children = node as Dictionary<string, object> ?? new Dictionary<string, object>();
                IEnumerable<string> keys = children.Keys
                    .OrderBy(k => byValue ? children[k] : null, ValueOrder.Instance)
                    .ThenBy(k => k, KeyOrder.Instance)
                    .Where(k => !hasStart || ValueOrder.Instance.Compare(byValue ? children[k] : null, start) >= 0)
                    .Where(k => !hasEnd || ValueOrder.Instance.Compare(byValue ? children[k] : null, end) <= 0)
                    .ToList();
                if (limitFirst > 0) keys = keys.Take(limitFirst);
                if (limitLast > 0) keys = keys.Skip(Math.Max(0, keys.Count() - limitLast));
                List<string> chosen = keys.ToList();
                var selected = chosen.ToDictionary(k => k, k => children[k]);
                return Task.FromResult(new DataSnapshot(key, selected.Count == 0 ? null : selected, chosen));
            }
        }

        bool IsFiltered => byValue || hasStart || hasEnd || limitFirst > 0 || limitLast > 0;
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(FirebaseDatabase database, string[] path) : base(database, path) { }

        public DatabaseReference Child(string pathString) =>
            new DatabaseReference(Database, Path.Concat(FirebaseDatabase.Split(pathString)).ToArray());

        // Each key is a path below this reference ("a/b/c"); each value replaces what is there (null removes it).
        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            lock (Database.Lock)
            {
                foreach (var pair in update)
                    Database.Set(Path.Concat(FirebaseDatabase.Split(pair.Key)).ToArray(), pair.Value);
            }
            // The writes are already in the tree and the task is complete on return, while in the
            // Firebase SDK the task completes only once the server confirms the update.
            return Task.CompletedTask;
        }

        public Task RemoveValueAsync()
        {
            lock (Database.Lock) Database.Set(Path, null);
            // The removal is already done when this returns a completed task; the Firebase SDK's
            // task completes after the server confirms it.
            return Task.CompletedTask;
        }
    }

    public class DataSnapshot
    {
        readonly object data;
        readonly List<string> order;

        internal DataSnapshot(string key, object data, List<string> order)
        {
            Key = key;
            this.data = data;
            this.order = order;
        }

        public string Key { get; }

        // Children as Dictionary<string, object>, or List<object> when the keys are mostly 0..n (Firebase's
        // array rule); otherwise long, double, string or bool; null when there is nothing here.
        public object Value => Export(data);

        public long ChildrenCount => data is Dictionary<string, object> children ? children.Count : 0;

        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                if (!(data is Dictionary<string, object> children)) return Enumerable.Empty<DataSnapshot>();
                IEnumerable<string> keys = order ?? (IEnumerable<string>)children.Keys.OrderBy(k => k, KeyOrder.Instance);
                return keys.Select(k => new DataSnapshot(k, children[k], null)).ToList();
            }
        }

        public DataSnapshot Child(string path)
        {
            object node = data;
            string[] keys = FirebaseDatabase.Split(path);
            foreach (string key in keys)
            {
                if (!(node is Dictionary<string, object> children) || !children.TryGetValue(key, out node))
                {
                    node = null;
                    break;
                }
            }
            return new DataSnapshot(keys.Length == 0 ? Key : keys[keys.Length - 1], node, null);
        }

        internal static object Copy(object node) =>
            node is Dictionary<string, object> children
                ? children.ToDictionary(p => p.Key, p => Copy(p.Value))
                : node;

        static object Export(object node)
        {
            if (!(node is Dictionary<string, object> children)) return node;
            var indexes = new List<int>();
            foreach (string k in children.Keys)
                if (KeyOrder.IsIndex(k, out int i)) indexes.Add(i);
            if (indexes.Count == children.Count && indexes.Max() < 2 * children.Count)
            {
                var list = new List<object>(new object[indexes.Max() + 1]);
                foreach (var pair in children) list[int.Parse(pair.Key)] = Export(pair.Value);
                return list;
            }
            return children.ToDictionary(p => p.Key, p => Export(p.Value));
        }
    }

    // Firebase key order: keys that are 32-bit whole numbers first, by number, then the rest as text.
    sealed class KeyOrder : IComparer<string>
    {
        public static readonly KeyOrder Instance = new KeyOrder();

        public static bool IsIndex(string key, out int value)
        {
            value = 0;
            return key.Length > 0 && (key == "0" || key[0] != '0') && key.All(char.IsAsciiDigit) && int.TryParse(key, out value);
        }

        static bool IsWhole(string key, out int value)
        {
            value = 0;
            if (key == "-0") return false;
            string digits = key.StartsWith("-") ? key.Substring(1) : key;
            return digits.Length > 0 && (digits == "0" || digits[0] != '0') && digits.All(char.IsAsciiDigit) && int.TryParse(key, out value);
        }

        public int Compare(string x, string y)
        {
            bool xi = IsWhole(x, out int a), yi = IsWhole(y, out int b);
            if (xi && yi) return a.CompareTo(b);
            if (xi != yi) return xi ? -1 : 1;
            return string.CompareOrdinal(x, y);
        }
    }

    // Firebase value order: null, false, true, numbers, text, objects (objects tie, the key decides).
    sealed class ValueOrder : IComparer<object>
    {
        public static readonly ValueOrder Instance = new ValueOrder();

        static int Rank(object v) => v switch
        {
            null => 0,
            bool b => b ? 2 : 1,
            long or double => 3,
            string => 4,
            _ => 5,
        };

        public int Compare(object x, object y)
        {
            int rx = Rank(x), ry = Rank(y);
            if (rx != ry) return rx.CompareTo(ry);
            if (rx == 3) return Convert.ToDouble(x).CompareTo(Convert.ToDouble(y));
            if (rx == 4) return string.CompareOrdinal((string)x, (string)y);
            return 0;
        }
    }
}

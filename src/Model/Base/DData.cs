/*
 * A string-keyed dictionary with typed readers that never throw on a missing key. A missing key or
 * a null key returns null, the type default or the given def. Scalars are converted through
 * IConvertible, and any non-string IEnumerable is read as a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ETModel
{
    /// <summary>
    /// 通用数据
    /// </summary>
    public class DData : Dictionary<string, object>
    {
        public DData()
        {
        }

        public DData(string key, object value)
        {
            this[key] = value;
        }

        /// <summary>
        /// The entries are copied, so later changes to either dictionary do not reach the other.
        /// </summary>
        public DData(IDictionary<string, object> data) : base(data)
        {
        }

        /// <summary>
        /// A null key returns null here instead of reaching the dictionary, which would throw.
        /// </summary>
        public object Query(string key) => key != null && TryGetValue(key, out var value) ? value : null;

        /// <summary>
        /// This is a type test without conversion, so a stored long read as int gives default.
        /// </summary>
        public T Query<T>(string key) => Query(key) is T value ? value : default;

        /// <summary>
        /// Convert.ToInt32 rounds half to even, so 2.5 gives 2 and 2.7 gives 3; a non-numeric
        /// string throws FormatException.
        /// </summary>
        public int QueryInt(string key, int def = 0) => Query(key) is IConvertible value ? Convert.ToInt32(value) : def;

        public long QueryLong(string key, long def = 0) => Query(key) is IConvertible value ? Convert.ToInt64(value) : def;

        public float QueryFloat(string key, float def = 0) => Query(key) is IConvertible value ? Convert.ToSingle(value) : def;

        public bool QueryBoolean(string key, bool def = false) => Query(key) is IConvertible value ? Convert.ToBoolean(value) : def;

        public string QueryString(string key) => Query(key)?.ToString();

        public DData QueryDData(string key)
        {
            var value = Query(key);
            // A stored DData is returned as it is, but any other dictionary is wrapped in a new
            // copy, so changes to that copy are not stored.
            return value as DData ?? (value is IDictionary<string, object> dict ? new DData(dict) : null);
        }

        public List<int> QueryIntList(string key) => QueryList(key)?.Select(Convert.ToInt32).ToList();

        public List<long> QueryLongList(string key) => QueryList(key)?.Select(Convert.ToInt64).ToList();

        public List<bool> QueryBooleanList(string key) => QueryList(key)?.Select(Convert.ToBoolean).ToList();

        /// <summary>
        /// With nullable set to false, a missing list gives an empty array instead of null.
        /// </summary>
        public int[] QueryIntArray(string key, bool nullable = true) => QueryIntList(key)?.ToArray() ?? (nullable ? null : new int[0]);

        /// <summary>
        /// Strings are excluded because they are enumerable as characters.
        /// </summary>
        private IEnumerable<object> QueryList(string key) => Query(key) is IEnumerable list && !(list is string) ? list.Cast<object>() : null;

        public void Set(string key, object value) => this[key] = value;

        public void SetInt(string key, int value) => this[key] = value;

        public void SetLong(string key, long value) => this[key] = value;

        public void SetFloat(string key, float value) => this[key] = value;

        public void SetBoolean(string key, bool value) => this[key] = value;

        public override string ToString() => System.Text.Json.JsonSerializer.Serialize(this);
    }
}

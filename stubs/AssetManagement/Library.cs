// Stand-in for the maker's ElteLix.AssetManagement library (not available): argument checks,
// type conversion, key/value mapping and the extension methods that the agent library calls.
namespace ElteLix.AssetManagement.Library
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public static class ArgumentValidator
    {
        public static void ValidateArgumentNotNull(string name, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void ValidateArgumentNotNullOrEmpty(string name, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("Argument '" + name + "' cannot be null or empty.", name);
            }
        }
    }

    public static class ChangeTypeHelpers
    {
        /// <summary>
        /// Converts a value to T: null gives default(T), nullable targets convert to their
        /// underlying type, enums are taken from their name or number.
        /// </summary>
        public static T ChangeType<T>(object value)
        {
            if (value == null || value is DBNull)
            {
                return default(T);
            }

            if (value is T same)
            {
                return same;
            }

            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
            {
                return (T)(value is string text
                    ? Enum.Parse(target, text, true)
                    : Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), CultureInfo.InvariantCulture)));
            }

            if (target == typeof(string))
            {
                return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Builds a TTarget from key/value pairs: each mapping takes the pairs whose key it matches,
    /// in the order the mappings were added.
    /// </summary>
    public class KeyValuePairPropertyMapper<TKey, TValue, TTarget> where TTarget : new()
    {
        private readonly List<Mapping> mappings = new List<Mapping>();

        public KeyValuePairPropertyMapper<TKey, TValue, TTarget> MapProperty(Func<TKey, bool> keyMatch, Action<TTarget, TValue> setter)
        {
            this.mappings.Add(new Mapping(keyMatch, false, (target, pairs) =>
            {
                foreach (var pair in pairs)
                {
                    setter(target, pair.Value);
                }
            }));
            return this;
        }

        public KeyValuePairPropertyMapper<TKey, TValue, TTarget> MapProperties<TSub>(Func<TKey, bool> keyMatch, KeyValuePairPropertyMapper<TKey, TValue, TSub> subMapper, Action<TTarget, TSub> assign)
            where TSub : new()
        {
            this.mappings.Add(new Mapping(keyMatch, false, (target, pairs) =>
            {
                if (pairs.Count > 0)
                {
                    assign(target, subMapper.Map(pairs));
                }
            }));
            return this;
        }

        /// <summary>
        /// The action gets the matching pairs that no earlier mapping took.
        /// </summary>
        public KeyValuePairPropertyMapper<TKey, TValue, TTarget> MapProperties(Func<TKey, bool> keyMatch, Action<TTarget, IEnumerable<KeyValuePair<TKey, TValue>>> action)
        {
            this.mappings.Add(new Mapping(keyMatch, true, (target, pairs) =>
            {
                if (pairs.Count > 0)
                {
                    action(target, pairs);
                }
            }));
            return this;
        }

        public TTarget Map(IEnumerable<KeyValuePair<TKey, TValue>> values)
        {
            var target = new TTarget();
            var pairs = values.ToList();
            var taken = new HashSet<TKey>();
            foreach (var mapping in this.mappings)
            {
                var matching = pairs.Where(pair => mapping.KeyMatch(pair.Key) && !(mapping.OnlyUntaken && taken.Contains(pair.Key))).ToList();
                mapping.Apply(target, matching);
                taken.UnionWith(matching.Select(pair => pair.Key));
            }

            return target;
        }

        private sealed class Mapping
        {
            public Mapping(Func<TKey, bool> keyMatch, bool onlyUntaken, Action<TTarget, List<KeyValuePair<TKey, TValue>>> apply)
            {
                this.KeyMatch = keyMatch;
                this.OnlyUntaken = onlyUntaken;
                this.Apply = apply;
            }

            public Func<TKey, bool> KeyMatch { get; }

            public bool OnlyUntaken { get; }

            public Action<TTarget, List<KeyValuePair<TKey, TValue>>> Apply { get; }
        }
    }
}

namespace ElteLix.AssetManagement.Library.ExtensionMethods
{
    using System;
    using System.Data;
    using System.Text.RegularExpressions;

    public static class ObjectExtensions
    {
        public static T As<T>(this object value) where T : class => value as T;

        public static void IfNull(this object value, Action action)
        {
            if (value == null)
            {
                action();
            }
        }

        public static void IfNotNull<T>(this T value, Action<T> action) where T : class
        {
            if (value != null)
            {
                action(value);
            }
        }
    }

    public static class StringExtensions
    {
        public static string IfNullOrEmptyThen(this string value, string alternative) =>
            string.IsNullOrEmpty(value) ? alternative : value;

        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        /// <summary>
        /// Matches the whole text against a pattern where * stands for any run of characters.
        /// </summary>
        public static bool Like(this string value, string pattern)
        {
            if (value == null || pattern == null)
            {
                return false;
            }

            return Regex.IsMatch(value, "^" + Regex.Escape(pattern).Replace(@"\*", ".*") + "$", RegexOptions.Singleline);
        }
    }

    public static class DataRowExtensions
    {
        /// <summary>
        /// The column's value as T, or the default when the column is missing or empty.
        /// </summary>
        public static T Field<T>(this DataRow row, string columnName, T defaultValue)
        {
            if (row == null || !row.Table.Columns.Contains(columnName) || row.IsNull(columnName))
            {
                return defaultValue;
            }

            return ChangeTypeHelpers.ChangeType<T>(row[columnName]);
        }
    }
}

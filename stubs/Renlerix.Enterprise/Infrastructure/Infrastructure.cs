// Stand-in for the maker's framework library (Renlerix.Enterprise): the small helpers that the
// rest of the stand-in uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Renlerix.Enterprise.Infrastructure
{
    /// <summary>Builds a table of text columns from column names and rows of values.</summary>
    public static class Tables
    {
        public static DataTable Create(string name, IEnumerable<string> columns, IEnumerable<IList<string>> rows)
        {
            DataTable table = new DataTable(name);
            foreach (string column in columns)
                table.Columns.Add(column, typeof(string));
            foreach (IList<string> row in rows)
            {
                DataRow values = table.NewRow();
                for (int i = 0; i < row.Count && i < table.Columns.Count; i++)
                    values[i] = row[i];
                table.Rows.Add(values);
            }
            return table;
        }
    }
}

namespace Renlerix.Enterprise.Infrastructure.GenericDictionary
{
    /// <summary>An ordered list whose items are found by a key that each item carries.</summary>
    public class KeyedList<TKey, TItem> : IEnumerable<TItem> where TItem : class
    {
        private readonly List<TItem> items = new List<TItem>();
        private readonly Func<TItem, TKey> keyOf;

        protected KeyedList(Func<TItem, TKey> keyOf)
        {
            this.keyOf = keyOf;
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>The item at that position, or null out of range.</summary>
        public TItem this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index] : null; }
        }

        public int IndexOf(TKey key)
        {
            return items.FindIndex(item => EqualityComparer<TKey>.Default.Equals(keyOf(item), key));
        }

        public bool Contains(TKey key)
        {
            return IndexOf(key) >= 0;
        }

        public TItem Get(TKey key)
        {
            return this[IndexOf(key)];
        }

        protected void Append(TItem item)
        {
            items.Add(item);
        }

        public bool Remove(TKey key)
        {
            int index = IndexOf(key);
            if (index >= 0)
                items.RemoveAt(index);
            return index >= 0;
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace Renlerix.Enterprise.Infrastructure.Objects
{
    /// <summary>Reads and writes an object's public read-write string, int and bool properties as text.</summary>
    public static class ObjectProperties
    {
        public static IEnumerable<System.Reflection.PropertyInfo> Of(object target)
        {
            foreach (System.Reflection.PropertyInfo info in target.GetType().GetProperties())
            {
                Type type = info.PropertyType;
                if (info.CanRead && info.CanWrite && (type == typeof(string) || type == typeof(int) || type == typeof(bool)))
                    yield return info;
            }
        }

        public static IDictionary<string, string> Read(object target)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (System.Reflection.PropertyInfo info in Of(target))
            {
                object value = info.GetValue(target, null);
                if (value != null)
                    values[info.Name] = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return values;
        }

        /// <summary>Sets the properties named in values; other names are ignored.</summary>
        public static void Write(object target, IDictionary<string, string> values)
        {
            foreach (System.Reflection.PropertyInfo info in Of(target))
            {
                string text;
                if (values.TryGetValue(info.Name, out text))
                    info.SetValue(target, Convert.ChangeType(text, info.PropertyType, CultureInfo.InvariantCulture), null);
            }
        }
    }
}

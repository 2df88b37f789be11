// Stand-in for the maker's framework library (Renlerix.Enterprise): data providers, their
// settings and filters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Renlerix.Enterprise.DataObject.Persistence;

namespace Renlerix.Enterprise.DataObject
{
    public interface IDataProvider
    {
        event EventHandler Ready;

        event EventHandler OpenFailure;

        /// <summary>Reads the source and raises Ready, or OpenFailure, before returning its success.</summary>
        bool Open();

        void Close();

        IEnumerable<string> TableNames { get; }

        DataTable GetTable(string name);
    }

    public interface IDataProviderSettings
    {
        /// <summary>The settings' name in the TypeNameTable.</summary>
        string GetValueString();

        /// <summary>The one provider of these settings, made on the first call.</summary>
        IDataProvider GetProvider();
    }

    public enum DataFilterType
    {
        AllRows
    }

    public interface IDataFilter
    {
        string TableName { get; set; }

        DataFilterType Type { get; }
    }

    /// <summary>A provider that reads its whole source into a DataSet on each Open.</summary>
    public class DataProvider : IDataProvider, IDisposable
    {
        private readonly Func<DataSet> load;
        private DataSet data;

        public DataProvider(Func<DataSet> load)
        {
            this.load = load;
        }

        public event EventHandler Ready;

        public event EventHandler OpenFailure;

        public bool Open()
        {
            try
            {
                data = load();
            }
            catch (Exception)
            {
                data = null;
            }
            EventHandler handler = data != null ? Ready : OpenFailure;
            if (handler != null)
                handler(this, EventArgs.Empty);
            return data != null;
        }

        public void Close()
        {
            data = null;
        }

        public IEnumerable<string> TableNames
        {
            get { return data == null ? Enumerable.Empty<string>() : data.Tables.Cast<DataTable>().Select(table => table.TableName).ToList(); }
        }

        public DataTable GetTable(string name)
        {
            return data != null && data.Tables.Contains(name) ? data.Tables[name] : null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>A source's settings; its provider reads the source with Load, at each open.</summary>
    public abstract class DataProviderSettings : IDataProviderSettings, IDisposable
    {
        private DataProvider provider;

        public string GetValueString()
        {
            return TypeNameTable.GetName(GetType());
        }

        public IDataProvider GetProvider()
        {
            return provider ?? (provider = new DataProvider(Load));
        }

        protected abstract DataSet Load();

        protected static DataSet Single(DataTable table)
        {
            DataSet set = new DataSet();
            set.Tables.Add(table);
            return set;
        }

        /// <summary>Disposes the provider these settings made, if any.</summary>
        public void Dispose()
        {
            if (provider != null)
                provider.Dispose();
            provider = null;
        }
    }
}

namespace Renlerix.Enterprise.DataObject.Filters
{
    /// <summary>Every row of its table passes.</summary>
    public class AllRowsFilter : IDataFilter
    {
        public string TableName { get; set; }

        public DataFilterType Type
        {
            get { return DataFilterType.AllRows; }
        }
    }
}

// Stand-in for the maker's framework library (Renlerix.Enterprise): the data engine that walks the
// rows of a configured source and gives the values bound to each target.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Renlerix.Enterprise.DataObject.Persistence;

namespace Renlerix.Enterprise.DataObject.Engine
{
    public enum DataEngineCommand
    {
        MoveEnd = 0,
        MoveFirst = 1,
        MoveHome = 2,
        MoveLast = 3,
        MoveNext = 4,
        MovePrevious = 5,
        Refresh = 6,
        Update = 7,
        Display = 8,
        Clear = 9,
        StopRepeat = 10,
        NoCommand = -1
    }

    public interface IDataApplier
    {
        void Apply(IDictionary<string, string> values);
    }

    public interface IDataEngine : IDisposable
    {
        void Execute(DataEngineCommand command);

        string GetColumnValue(string columnName);

        string GetColumnValue(int index);

        IDictionary<string, string> GetColumnValues();

        string GetObjectValue(string objectName);

        IDictionary<string, string> GetObjectValues();

        bool BOF { get; }

        bool EOF { get; }

        bool Wrap { get; set; }

        IDataProvider Provider { get; }

        event EventHandler EndOfData;

        event EventHandler EngineReady;
    }

    public class DataEngine : IDataEngine
    {
        private readonly DataSourceConfiguration config;
        private DataTable rows;
        private int position = -1;

        public DataEngine(DataSourceConfiguration config)
        {
            this.config = config;
        }

        public event EventHandler EndOfData;

        public event EventHandler EngineReady;

        public bool Wrap { get; set; }

        public IDataProvider Provider
        {
            get { return config.Settings != null ? config.Settings.GetProvider() : null; }
        }

        public bool Open()
        {
            return Provider != null && Provider.Open();
        }

        private DataTable Rows
        {
            get
            {
                if (rows == null)
                    Load();
                return rows;
            }
        }

        private int Count
        {
            get { return Rows != null ? Rows.Rows.Count : 0; }
        }

        public bool BOF
        {
            get { return position < 0; }
        }

        public bool EOF
        {
            get { return position >= Count; }
        }

        private void Load()
        {
            IDataProvider provider = Provider;
            if (provider == null)
                return;
            string name = config.Filter != null ? config.Filter.TableName : null;
            rows = provider.GetTable(name ?? provider.TableNames.FirstOrDefault() ?? "");
            EventHandler handler = EngineReady;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public void Execute(DataEngineCommand command)
        {
            int last = Count - 1;
            switch (command)
            {
                case DataEngineCommand.MoveHome:
                    position = -1;
                    break;
                case DataEngineCommand.MoveEnd:
                    position = last + 1;
                    break;
                case DataEngineCommand.MoveFirst:
                    position = 0;
                    break;
                case DataEngineCommand.MoveLast:
                    position = last;
                    break;
                case DataEngineCommand.MoveNext:
                    if (position >= last)
                    {
                        EventHandler handler = EndOfData;
                        if (handler != null)
                            handler(this, EventArgs.Empty);
                        position = Wrap ? 0 : last + 1;
                    }
                    else
                        position++;
                    break;
                case DataEngineCommand.MovePrevious:
                    position = position > 0 ? position - 1 : Wrap ? last : -1;
                    break;
                case DataEngineCommand.Refresh:
                    if (Provider != null && Provider.Open())
                        Load();
                    break;
            }
        }

        private DataRow Current
        {
            get { return BOF || EOF ? null : Rows.Rows[position]; }
        }

        public string GetColumnValue(string columnName)
        {
            if (Current == null)
                return "";
            return Rows.Columns.Contains(columnName) ? Convert.ToString(Current[columnName]) : null;
        }

        public string GetColumnValue(int index)
        {
            if (Current == null)
                return "";
            return index >= 0 && index < Rows.Columns.Count ? Convert.ToString(Current[index]) : null;
        }

        public IDictionary<string, string> GetColumnValues()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (Current != null)
                foreach (DataColumn column in Rows.Columns)
                    values[column.ColumnName] = Convert.ToString(Current[column]);
            return values;
        }

        /// <summary>The values of the columns bound to that target, in binding order, joined by one space.</summary>
        public string GetObjectValue(string objectName)
        {
            IEnumerable<string> values = config.Bindings
                .Where(binding => binding.TargetName == objectName)
                .Select(binding => GetColumnValue(binding.ColumnName))
                .Where(value => value != null);
            return string.Join(" ", values);
        }

        public IDictionary<string, string> GetObjectValues()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (Current != null)
                foreach (DataBoundColumn binding in config.Bindings)
                    if (!string.IsNullOrEmpty(binding.TargetName) && !values.ContainsKey(binding.TargetName))
                        values[binding.TargetName] = GetObjectValue(binding.TargetName);
            return values;
        }

        public void Dispose()
        {
            rows = null;
        }
    }
}

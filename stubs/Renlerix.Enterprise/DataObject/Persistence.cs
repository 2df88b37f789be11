// Stand-in for the maker's framework library (Renlerix.Enterprise): the data source configuration,
// its bindings and its text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Renlerix.Enterprise.DataObject.Filters;
using Renlerix.Enterprise.Infrastructure.Objects;

namespace Renlerix.Enterprise.DataObject.Persistence
{
    public class DataBoundColumn
    {
        public string ColumnName { get; set; }

        public string TargetName { get; set; }
    }

    public class DataBoundColumnList : List<DataBoundColumn>
    {
    }

    /// <summary>The names of the source types and their settings classes.</summary>
    public static class TypeNameTable
    {
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>
        {
            { "Text", typeof(Providers.Text.TextDataProviderSettings) },
            { "Xml", typeof(Providers.Xml.XmlDataProviderSettings) },
            { "Rss", typeof(Providers.Rss.RssDataProviderSettings) },
            { "Web", typeof(Providers.Web.WebDataProviderSettings) },
            { "Excel", typeof(Providers.Excel.ExcelDataProviderSettings) },
            { "Access", typeof(Providers.Access.AccessDataProviderSettings) },
            { "Dsn", typeof(Providers.Dsn.DsnDataProviderSettings) },
            { "APWebFeed", typeof(Providers.APWebFeed.ApWebDataProviderSettings) },
            { "Images", typeof(Providers.Directory.Images.ImageDataProviderSettings) },
            { "Movies", typeof(Providers.Directory.Movies.MovieDataProviderSettings) },
            { "Google", typeof(Providers.Google.GoogleDataProviderSettings) },
            { "Parameters", typeof(Providers.Parameters.ParameterDataProviderSettings) },
        };

        /// <summary>The settings type of that name, or null.</summary>
        public static Type GetType(string name)
        {
            Type type;
            return name != null && types.TryGetValue(name, out type) ? type : null;
        }

        public static string GetName(Type type)
        {
            return types.FirstOrDefault(entry => entry.Value == type).Key;
        }
    }

    /// <summary>
    /// A source's settings, the filter choosing its table and the column bindings, read from and
    /// written to text such as
    /// &lt;DataSource Type="Text"&gt;&lt;Settings FileName="songs.csv" Delimiter="," /&gt;&lt;Filter TableName="songs" /&gt;&lt;Binding Column="Title" Target="Title" /&gt;&lt;/DataSource&gt;
    /// </summary>
    public class DataSourceConfiguration : IDisposable
    {
        private DataBoundColumnList bindings = new DataBoundColumnList();

        public DataSourceConfiguration()
        {
        }

        /// <summary>Text that cannot be read gives an empty configuration.</summary>
        public DataSourceConfiguration(string text)
        {
            try
            {
                XElement root = XElement.Parse(text);
                Type type = TypeNameTable.GetType((string)root.Attribute("Type"));
                IDataProviderSettings settings = (IDataProviderSettings)Activator.CreateInstance(type);
                XElement values = root.Element("Settings");
                if (values != null)
                    ObjectProperties.Write(settings, values.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value));
                XElement filter = root.Element("Filter");
                if (filter != null)
                    Filter = new AllRowsFilter { TableName = (string)filter.Attribute("TableName") };
                foreach (XElement binding in root.Elements("Binding"))
                    Bindings.Add(new DataBoundColumn { ColumnName = (string)binding.Attribute("Column"), TargetName = (string)binding.Attribute("Target") });
                Settings = settings;
            }
            catch (Exception)
            {
                Filter = null;
                Bindings.Clear();
            }
        }

        public IDataProviderSettings Settings { get; set; }

        public IDataFilter Filter { get; set; }

        public DataBoundColumnList Bindings
        {
            get { return bindings; }
            set { bindings = value ?? new DataBoundColumnList(); }
        }

        public override string ToString()
        {
            XElement root = new XElement("DataSource");
            if (Settings != null)
            {
                root.Add(new XAttribute("Type", Settings.GetValueString()));
                root.Add(new XElement("Settings", ObjectProperties.Read(Settings).Select(value => new XAttribute(value.Key, value.Value))));
            }
            if (Filter != null && Filter.TableName != null)
                root.Add(new XElement("Filter", new XAttribute("TableName", Filter.TableName)));
            foreach (DataBoundColumn binding in Bindings)
                root.Add(new XElement("Binding", new XAttribute("Column", binding.ColumnName ?? ""), new XAttribute("Target", binding.TargetName ?? "")));
            return root.ToString(SaveOptions.DisableFormatting);
        }

        public void Dispose()
        {
            IDisposable settings = Settings as IDisposable;
            if (settings != null)
                settings.Dispose();
        }
    }
}

// Stand-in for the maker's framework library (Renlerix.Enterprise): the sources read for real here,
// delimited text, XML, RSS and folders of images or movies.
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Renlerix.Enterprise.Infrastructure;
using Renlerix.Enterprise.DataObject.Presentation;

namespace Renlerix.Enterprise.DataObject.Providers.Text
{
    /// <summary>The first line names the columns; one table named after the file.</summary>
    public class TextDataProviderSettings : DataProviderSettings
    {
        public string FileName { get; set; }

        public string Delimiter { get; set; } = ",";

        protected override DataSet Load()
        {
            string[] separator = { Delimiter };
            List<string[]> lines = File.ReadAllLines(FileName).Where(line => line.Length > 0)
                .Select(line => line.Split(separator, System.StringSplitOptions.None)).ToList();
            return Single(Tables.Create(Path.GetFileNameWithoutExtension(FileName), lines[0], lines.Skip(1)));
        }
    }

    public class TextDataProviderSettingsMediator : DataProviderSettingsMediator<TextDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Xml
{
    /// <summary>The tables that System.Data reads from the file.</summary>
    public class XmlDataProviderSettings : DataProviderSettings
    {
        public string FileName { get; set; }

        protected override DataSet Load()
        {
            DataSet data = new DataSet();
            data.ReadXml(FileName);
            return data;
        }
    }

    public class XmlDataProviderSettingsMediator : DataProviderSettingsMediator<XmlDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Rss
{
    /// <summary>A feed from a file: or http: URL; one table "items".</summary>
    public class RssDataProviderSettings : DataProviderSettings
    {
        private static readonly string[] Columns = { "title", "link", "description", "pubDate" };

        public string Url { get; set; }

        protected override DataSet Load()
        {
            IEnumerable<XElement> items = XDocument.Load(Url).Descendants("item");
            return Single(Tables.Create("items", Columns, items.Select(item => Columns.Select(column => (string)item.Element(column) ?? "").ToList())));
        }
    }

    public class RssDataProviderSettingsMediator : DataProviderSettingsMediator<RssDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Directory
{
    /// <summary>One table of the folder's files with the given endings, by name: Name, Path.</summary>
    public abstract class DirectoryDataProviderSettings : DataProviderSettings
    {
        private readonly string table;
        private readonly string[] endings;

        protected DirectoryDataProviderSettings(string table, params string[] endings)
        {
            this.table = table;
            this.endings = endings;
        }

        public string Folder { get; set; }

        protected override DataSet Load()
        {
            IEnumerable<string> files = System.IO.Directory.GetFiles(Folder)
                .Where(file => endings.Contains(Path.GetExtension(file).ToLowerInvariant()))
                .OrderBy(file => Path.GetFileName(file), System.StringComparer.Ordinal);
            return Single(Tables.Create(table, new[] { "Name", "Path" }, files.Select(file => new[] { Path.GetFileName(file), file })));
        }
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Directory.Images
{
    public class ImageDataProviderSettings : DirectoryDataProviderSettings
    {
        public ImageDataProviderSettings() : base("Images", ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".tif", ".tiff")
        {
        }
    }

    public class ImageDataProviderSettingsMediator : DataProviderSettingsMediator<ImageDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Directory.Movies
{
    public class MovieDataProviderSettings : DirectoryDataProviderSettings
    {
        public MovieDataProviderSettings() : base("Movies", ".avi", ".mov", ".mp4", ".mpg", ".mpeg", ".wmv", ".mkv")
        {
        }
    }

    public class MovieDataProviderSettingsMediator : DataProviderSettingsMediator<MovieDataProviderSettings>
    {
    }
}

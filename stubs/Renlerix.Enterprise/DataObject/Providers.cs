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
    public class TextDataProviderSettings : DataProviderSettings
    {
        public string FileName { get; set; }

        public string Delimiter { get; set; } = ",";

        protected override DataProvider CreateProvider()
        {
            return new TextDataProvider(this);
        }
    }

    /// <summary>The first line names the columns; one table named after the file.</summary>
    public class TextDataProvider : DataProvider
    {
        private readonly TextDataProviderSettings settings;

        public TextDataProvider(TextDataProviderSettings settings)
        {
            this.settings = settings;
        }

        protected override DataSet Load()
        {
            string[] separator = { settings.Delimiter };
            List<string[]> lines = File.ReadAllLines(settings.FileName).Where(line => line.Length > 0)
                .Select(line => line.Split(separator, System.StringSplitOptions.None)).ToList();
            return Single(Tables.Create(Path.GetFileNameWithoutExtension(settings.FileName), lines[0], lines.Skip(1)));
        }
    }

    public class TextDataProviderSettingsMediator : DataProviderSettingsMediator<TextDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Xml
{
    public class XmlDataProviderSettings : DataProviderSettings
    {
        public string FileName { get; set; }

        protected override DataProvider CreateProvider()
        {
            return new XmlDataProvider(this);
        }
    }

    /// <summary>The tables that System.Data reads from the file.</summary>
    public class XmlDataProvider : DataProvider
    {
        private readonly XmlDataProviderSettings settings;

        public XmlDataProvider(XmlDataProviderSettings settings)
        {
            this.settings = settings;
        }

        protected override DataSet Load()
        {
            DataSet data = new DataSet();
            data.ReadXml(settings.FileName);
            return data;
        }
    }

    public class XmlDataProviderSettingsMediator : DataProviderSettingsMediator<XmlDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Rss
{
    public class RssDataProviderSettings : DataProviderSettings
    {
        public string Url { get; set; }

        protected override DataProvider CreateProvider()
        {
            return new RssDataProvider(this);
        }
    }

    /// <summary>A feed from a file: or http: URL; one table "items".</summary>
    public class RssDataProvider : DataProvider
    {
        private static readonly string[] Columns = { "title", "link", "description", "pubDate" };

        private readonly RssDataProviderSettings settings;

        public RssDataProvider(RssDataProviderSettings settings)
        {
            this.settings = settings;
        }

        protected override DataSet Load()
        {
            IEnumerable<XElement> items = XDocument.Load(settings.Url).Descendants("item");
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
    public class DirectoryDataProvider : DataProvider
    {
        private readonly System.Func<string> folder;
        private readonly string table;
        private readonly string[] endings;

        public DirectoryDataProvider(System.Func<string> folder, string table, params string[] endings)
        {
            this.folder = folder;
            this.table = table;
            this.endings = endings;
        }

        protected override DataSet Load()
        {
            IEnumerable<string> files = System.IO.Directory.GetFiles(folder())
                .Where(file => endings.Contains(Path.GetExtension(file).ToLowerInvariant()))
                .OrderBy(file => Path.GetFileName(file), System.StringComparer.Ordinal);
            return Single(Tables.Create(table, new[] { "Name", "Path" }, files.Select(file => new[] { Path.GetFileName(file), file })));
        }
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Directory.Images
{
    public class ImageDataProviderSettings : DataProviderSettings
    {
        public string Folder { get; set; }

        protected override DataProvider CreateProvider()
        {
            return new DirectoryDataProvider(() => Folder, "Images", ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".tif", ".tiff");
        }
    }

    public class ImageDataProviderSettingsMediator : DataProviderSettingsMediator<ImageDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Directory.Movies
{
    public class MovieDataProviderSettings : DataProviderSettings
    {
        public string Folder { get; set; }

        protected override DataProvider CreateProvider()
        {
            return new DirectoryDataProvider(() => Folder, "Movies", ".avi", ".mov", ".mp4", ".mpg", ".mpeg", ".wmv", ".mkv");
        }
    }

    public class MovieDataProviderSettingsMediator : DataProviderSettingsMediator<MovieDataProviderSettings>
    {
    }
}

// Stand-in for the maker's framework library (Renlerix.Enterprise): plain stand-ins for the sources
// that are not at hand here, web pages, Office files through OLE DB, ODBC data source names, a news
// agency's feed and a web search service. Their settings name the source; their provider's Open
// raises OpenFailure and returns false.
using System;
using System.Data;
using Renlerix.Enterprise.DataObject.Presentation;

namespace Renlerix.Enterprise.DataObject.Providers
{
    public class UnavailableDataProvider : DataProvider
    {
        private readonly string source;

        public UnavailableDataProvider(string source)
        {
            this.source = source;
        }

        protected override DataSet Load()
        {
            throw new NotSupportedException(source + " sources are not at hand in this stand-in.");
        }
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Web
{
    public class WebDataProviderSettings : DataProviderSettings
    {
        public string Url { get; set; }

        protected override DataProvider CreateProvider()
        {
            return new UnavailableDataProvider("Web page");
        }
    }

    public class WebDataProviderSettingsMediator : DataProviderSettingsMediator<WebDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Excel
{
    public class ExcelDataProviderSettings : DataProviderSettings
    {
        public string FileName { get; set; }

        protected override DataProvider CreateProvider()
        {
            return new UnavailableDataProvider("Excel");
        }
    }

    public class ExcelDataProviderSettingsMediator : DataProviderSettingsMediator<ExcelDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Access
{
    public class AccessDataProviderSettings : DataProviderSettings
    {
        public string FileName { get; set; }

        protected override DataProvider CreateProvider()
        {
            return new UnavailableDataProvider("Access");
        }
    }

    public class AccessDataProviderSettingsMediator : DataProviderSettingsMediator<AccessDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Dsn
{
    public class DsnDataProviderSettings : DataProviderSettings
    {
        public string Dsn { get; set; }

        protected override DataProvider CreateProvider()
        {
            return new UnavailableDataProvider("ODBC");
        }
    }

    public class DsnDataProviderSettingsMediator : DataProviderSettingsMediator<DsnDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.APWebFeed
{
    public class ApWebDataProviderSettings : DataProviderSettings
    {
        public string Url { get; set; }

        protected override DataProvider CreateProvider()
        {
            return new UnavailableDataProvider("News feed");
        }
    }

    public class ApWebDataProviderSettingsMediator : DataProviderSettingsMediator<ApWebDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Google
{
    public class GoogleDataProviderSettings : DataProviderSettings
    {
        public string Url { get; set; }

        protected override DataProvider CreateProvider()
        {
            return new UnavailableDataProvider("Web service");
        }
    }

    public class GoogleDataProviderSettingsMediator : DataProviderSettingsMediator<GoogleDataProviderSettings>
    {
    }
}

// Stand-in for the maker's framework library (Renlerix.Enterprise): plain stand-ins for the sources
// that are not at hand here, web pages, Office files through OLE DB, ODBC data source names, a news
// agency's feed and a web search service. Their settings name the source; their provider's Open
// raises OpenFailure and returns false.
using System;
using System.Data;
using Renlerix.Enterprise.DataObject.Presentation;

namespace Renlerix.Enterprise.DataObject.Providers
{
    public abstract class UnavailableDataProviderSettings : DataProviderSettings
    {
        protected override DataSet Load()
        {
            throw new NotSupportedException(GetValueString() + " sources are not at hand in this stand-in.");
        }
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Web
{
    public class WebDataProviderSettings : UnavailableDataProviderSettings
    {
        public string Url { get; set; }
    }

    public class WebDataProviderSettingsMediator : DataProviderSettingsMediator<WebDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Excel
{
    public class ExcelDataProviderSettings : UnavailableDataProviderSettings
    {
        public string FileName { get; set; }
    }

    public class ExcelDataProviderSettingsMediator : DataProviderSettingsMediator<ExcelDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Access
{
    public class AccessDataProviderSettings : UnavailableDataProviderSettings
    {
        public string FileName { get; set; }
    }

    public class AccessDataProviderSettingsMediator : DataProviderSettingsMediator<AccessDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Dsn
{
    public class DsnDataProviderSettings : UnavailableDataProviderSettings
    {
        public string Dsn { get; set; }
    }

    public class DsnDataProviderSettingsMediator : DataProviderSettingsMediator<DsnDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.APWebFeed
{
    public class ApWebDataProviderSettings : UnavailableDataProviderSettings
    {
        public string Url { get; set; }
    }

    public class ApWebDataProviderSettingsMediator : DataProviderSettingsMediator<ApWebDataProviderSettings>
    {
    }
}

namespace Renlerix.Enterprise.DataObject.Providers.Google
{
    public class GoogleDataProviderSettings : UnavailableDataProviderSettings
    {
        public string Url { get; set; }
    }

    public class GoogleDataProviderSettingsMediator : DataProviderSettingsMediator<GoogleDataProviderSettings>
    {
    }
}

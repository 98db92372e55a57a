// The device's locale: region, language and locale name of the current culture.
using System.Globalization;
using SolsaVel.Core.Services;

namespace SolsaVel.Droid.Services
{
    public class LocaleService : ILocaleService
    {
        public string GetCountry() => RegionInfo.CurrentRegion.TwoLetterISORegionName;
        public string GetLanguage() => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        public string GetLocale() => CultureInfo.CurrentCulture.Name;
    }
}

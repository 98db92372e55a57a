/*
 * Reports the country, language and locale as plain strings.
 */
namespace SolsaVel.Core.Services;

public interface ILocaleService
{
    string GetCountry();

    string GetLanguage();
    string GetLocale();
}

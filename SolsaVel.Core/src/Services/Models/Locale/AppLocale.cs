/*
 * App locales, with Default first, followed by language and regional codes.
 */
namespace SolsaVel.Core.Services.Models.Locale
{
    public enum AppLocale
    {
        Default, en, de, es, fr, it, ja, ko, nl, pl, pt, ru, sv, zh, zh_rCN, zh_rHK, zh_rSG, zh_rTW
    }
}

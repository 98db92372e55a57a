/*
 * Looks up localised text by key and can reset the loaded strings.
 */
namespace SolsaVel.Core.Services
{
    public interface ILocalisedStringService
    {
        public string Get(string key);

        void ResetStrings();
    }
}

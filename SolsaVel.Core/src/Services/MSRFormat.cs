/*
 * Separates having no format from the MFILE and MZIP formats.
 */
namespace SolsaVel.Core.Services
{
    public enum MSRFormat
    {
        None, MFILE, MZIP
    }
}

/*
 * Supplies the current UTC time as a DateTime property.
 */
namespace SolsaVel.Core.Services;

public interface IDateTimeService
{
    DateTime UtcNow { get; }

}

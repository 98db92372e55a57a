/*
 * Pairs a BravodexModule with a registration status that reads Unknown until a caller assigns
 * another value.
 */
using SolsaVel.Core.Api.Models;

namespace SolsaVel.Core.Services.Models.Api
{
    public class ModuleRegistrationReponse
    {
        public BravodexModule Module { get; set; }
        public ModuleRegistrationStatus Status { get; set; } = ModuleRegistrationStatus.Unknown;
    }
}

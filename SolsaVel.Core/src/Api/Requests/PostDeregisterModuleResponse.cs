/*
 * Empty type, so deserializing a reply into it keeps none of its fields.
 */
using SolsaVel.Core.Api.Models;

namespace SolsaVel.Core.Api.Requests
{
    public class PostDeregisterModuleResponse
    {
    }
}

/*
 * Adds nothing, so a login reply fills the user, modules and features of the base.
 */
using SolsaVel.Core.Api.Models;

namespace SolsaVel.Core.Api.Requests
{
    public class PostLoginResponse : LoginResponseModelOLD
    {
    }
}

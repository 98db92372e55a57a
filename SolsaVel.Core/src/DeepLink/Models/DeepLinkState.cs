/*
 * Deep-link progress states None, Start and Finish, with None as 0.
 */
namespace SolsaVel.Core.DeepLink.Models;

public enum DeepLinkState
{
    None,
    Start,
    Finish
}

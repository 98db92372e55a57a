/*
 * Contract that parses a deep-link URL into a DeepLinkQuery and checks it for a return link.
 */
using SolsaVel.Core.DeepLink.Models;

namespace SolsaVel.Core.DeepLink;

public interface IDeepLinkCommandParser
{
    bool HasReturnLink(string url);
    DeepLinkQuery Parse(string url);
}

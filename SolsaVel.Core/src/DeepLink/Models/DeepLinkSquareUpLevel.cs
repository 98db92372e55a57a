/*
 * Square-up levels ordered None, Low, Med, High, with None as 0.
 */
namespace SolsaVel.Core.DeepLink.Models;

public enum DeepLinkSquareUpLevel
{
    None,
    Low,
    Med,
    High
}

/*
 * Builds a Ribbon bound to the given ribbon view model.
 */
namespace SolsaVel.Core.RibbonState;

public interface IRibbonFactory
{
    Ribbon Create(IRibbonViewModel viewmodel);
}

/*
 * Ribbon view model contract that adds a single refresh callback, OnRefresh.
 */
namespace SolsaVel.Core.RibbonState;

public interface IRibbonTarget : IRibbonViewModel
{
    void OnRefresh();
}

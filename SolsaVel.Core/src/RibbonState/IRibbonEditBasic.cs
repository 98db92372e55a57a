/*
 * Reads the current point's ignore state, whether it may change, and toggles it.
 */
namespace SolsaVel.Core.RibbonState;

public interface IRibbonEditBasic : IRibbonViewModel
{
    bool CanToggleIgnorePoint { get; }
    bool CurrentIgnorePoint { get; }

    void ToggleIgnorePoint();
}

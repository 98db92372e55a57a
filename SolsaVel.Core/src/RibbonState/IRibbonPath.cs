using BravaFen;

namespace SolsaVel.Core.RibbonState;

/// <summary>
/// Path ribbon contract.
/// </summary>
public interface IRibbonPath : IRibbonViewModel
{
    #region Properties
    bool CanChangePath { get; }
    /// <summary>
    /// The path type comes from BravodexPath.BravodexPathType.
    /// </summary>
    BravodexPath.BravodexPathType CurrentPathType { get; }

    void OnChangePathType(BravodexPath.BravodexPathType type);
    #endregion
}

/*
 * Ribbon contract that exposes an observable collection of ribbon items and flags for which ribbon
 * section is open. It also provides commands to show a ribbon type or select an item. Refresh
 * requests reach the view through two MvxInteraction properties, one carrying a single int and one
 * a pair of ints. Since IRibbon extends IDisposable, implementers own disposal.
 */
using SolsaVel.Core.Controls;
using SolsaVel.Core.ViewModels.Measurement.Models;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.RibbonState;

public interface IRibbon : IDisposable
{
    #region Ribbon Items
    BravodexObservableCollection<RibbonItem> RibbonItems { get; }
    bool RibbonIsHidden { get; }

    // helper methods for view
    bool IsViewRibbonOpen { get; }
    bool IsPathRibbonOpen { get; }
    bool IsEditRibbonOpen { get; }
    bool IsFileRibbonOpen { get; }
    bool IsLayerRibbonOpen { get; }
    bool IsFloorRibbonOpen { get; }
    #endregion
    #region Commands

    IMvxCommand<RibbonTypeEnum> ShowRibbonCommand { get; }

    IMvxAsyncCommand<RibbonItem> SelectRibbonItemCommand { get; }

    #endregion

    #region Actions

    MvxInteraction<int> RibbonRefreshAction { get; }
    MvxInteraction<Tuple<int, int>> RibbonRangeRefreshAction { get; }

    #endregion

    int StartRibbonIndex { get; }
    /// <summary>
    /// forceOpen defaults to false.
    /// </summary>
    void ShowRibbon(RibbonTypeEnum ribbonType, bool forceOpen = false);
    void Refresh();
    void Close();
}

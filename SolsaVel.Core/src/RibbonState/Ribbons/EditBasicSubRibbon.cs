/*
 * Builds the edit sub-ribbon's items from a view model that is held only through a weak reference,
 * and forwards the ignore-point toggle back to it. The constructor keeps the view model only if it
 * implements IRibbonEditBasic. Build and the state properties fall back to an empty list, the
 * default mode or false once no target is available. Selecting the toggle item collapses the
 * ribbon and then asks the view model to toggle the current point.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.ViewModels.Measurement.Models;

namespace SolsaVel.Core.RibbonState.Ribbons;

public class EditBasicSubRibbon : SubRibbon
{
    private readonly WeakReference<IRibbonEditBasic> _viewModel;
        
    /// <summary>
    /// Yields null both when the constructor skipped storing a reference (the view model was not an
    /// IRibbonEditBasic) and when the target has been collected.
    /// </summary>
    private IRibbonEditBasic ViewModel => _viewModel != null && _viewModel.TryGetTarget(out var target) ? target : null;
    protected MeasurementMode Mode => ViewModel?.Mode ?? default;
    protected bool CanToggleIgnorePoint => ViewModel?.CanToggleIgnorePoint ?? false;
    protected bool CurrentIgnorePoint => ViewModel?.CurrentIgnorePoint ?? false;

    public EditBasicSubRibbon(IRibbonViewModel viewModel)
    {
        if (!(viewModel is IRibbonEditBasic)) return;
        _viewModel = new WeakReference<IRibbonEditBasic>(viewModel as IRibbonEditBasic);
    }

    public override List<RibbonItem> Build()
    {
        if (ViewModel == null)
            return new List<RibbonItem>();

        var res = new List<RibbonItem>();
        // The ignore toggle is offered only when the mode is neither an angle nor a distance mode;
        // its lambdas re-read the view model each time they are evaluated, so enabled and checked
        // state follow later changes.
        if (!BravodexModesHelper.IsAngleMode(Mode) && !BravodexModesHelper.IsDistanceMode(Mode))
            res.Add(new RibbonItem(RibbonTypeEnum.Edit_ToggleIgnore, true, true, null,
                () => CanToggleIgnorePoint,
                null,
                () => CurrentIgnorePoint));
        res.Add(new RibbonItem(RibbonTypeEnum.Edit_Help, true));

        return res;
    }

    protected override Task OnItemSelected(RibbonItem item)
    {
        // A null item passes this check because null == false is false, but it then matches no
        // case below.
        if (item?.Enabled == false)
            return Task.CompletedTask;

        switch (item?.Item)
        {
            case RibbonTypeEnum.Edit_ToggleIgnore:
                // Items are collapsed before the toggle runs, so the ribbon closes even when the
                // toggle turns out not to be allowed.
                DoCollapseAllItems();
                OnToggleIgnorePoint();
                break;
        }
        return Task.CompletedTask;

    }
        
    private void OnToggleIgnorePoint() {
        // Re-checks permission at selection time, since the item's enabled state may be stale by
        // then.
        if (CanToggleIgnorePoint)
            ViewModel?.ToggleIgnorePoint();
    }
}

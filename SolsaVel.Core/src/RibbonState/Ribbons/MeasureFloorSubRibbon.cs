/*
 * Floor measurement ribbon offering four mode buttons (wall, door, window, stairs), whose enabled
 * and active states are read from a weakly held IRibbonMeasureFloor view model. Selecting one
 * collapses the ribbon and passes the matching FloorPlanMode back to the view model through
 * GetFloorPlanMode.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.ViewModels.Measurement.Models;
using MvvmCross.Commands;

namespace SolsaVel.Core.RibbonState.Ribbons
{
    public class MeasureFloorSubRibbon : SubRibbon
    {
        private readonly WeakReference<IRibbonMeasureFloor> _viewModel;
        private IRibbonMeasureFloor ViewModel => _viewModel != null && _viewModel.TryGetTarget(out var target) ? target : null;
        /// <summary>
        /// Converts through int so that, when the view model is missing, the result falls back to
        /// the enum member whose underlying value is 0.
        /// </summary>
        private FloorPlanMode CurrentFloorPlanMode => (FloorPlanMode)(ViewModel is { } vm ? (int)vm.CurrentFloorPlanMode : 0);
        /// <summary>
        /// With no view model, every mode button reads as disabled.
        /// </summary>
        private bool CanChangeFloorPlanMode => ViewModel?.CanChangeFloorPlanMode ?? false;

        public MeasureFloorSubRibbon(IRibbonViewModel viewModel)
        {
            if (viewModel is IRibbonMeasureFloor v)
                _viewModel = new WeakReference<IRibbonMeasureFloor>(v);
        }

        public override List<RibbonItem> Build()
        {
            // All four items are always built. Each is active when the current mode equals its
            // own, so exactly one is highlighted whenever the mode is one of these four.
            var items = new List<RibbonItem>
            {
                new RibbonItem(
                    item: RibbonTypeEnum.Floor_ModeWall,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanChangeFloorPlanMode,
                    activeFunc: () => CurrentFloorPlanMode == FloorPlanMode.Wall)
                ,
                new RibbonItem(
                    item: RibbonTypeEnum.Floor_ModeDoor,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanChangeFloorPlanMode,
                    activeFunc: () => CurrentFloorPlanMode == FloorPlanMode.Door),
                    new RibbonItem(
                    item: RibbonTypeEnum.Floor_ModeWindow,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanChangeFloorPlanMode,
                    activeFunc: () => CurrentFloorPlanMode == FloorPlanMode.Window),
                new RibbonItem(
                    item: RibbonTypeEnum.Floor_ModeStairs ,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanChangeFloorPlanMode,
                    activeFunc: () => CurrentFloorPlanMode == FloorPlanMode.Stairs),
            };
            return items;
        }

        protected override Task OnItemSelected(RibbonItem item)
        {
            // A null item is not rejected here; it becomes None and takes the default branch.
            if (item?.Enabled == false) return Task.CompletedTask;
            var ribbon = item?.Item ?? RibbonTypeEnum.None;
            switch (ribbon)
            {
                case RibbonTypeEnum.Floor_ModeDoor:
                case RibbonTypeEnum.Floor_ModeWindow:
                case RibbonTypeEnum.Floor_ModeWall:
                case RibbonTypeEnum.Floor_ModeStairs:
                    DoCollapseAllItems();
                    // GetFloorPlanMode is called only with these four values; for example,
                    // Floor_ModeWindow gives FloorPlanMode.Window, so its Wall fallback is never
                    // reached from here.
                    ViewModel?.SetFloorPlanMode(GetFloorPlanMode(ribbon));
                    break;
                default:
                    break;
            }
            return Task.CompletedTask;
        }

        private static FloorPlanMode GetFloorPlanMode(RibbonTypeEnum val) => val switch
        {
            RibbonTypeEnum.Floor_ModeDoor => FloorPlanMode.Door,
            RibbonTypeEnum.Floor_ModeWindow => FloorPlanMode.Window,
            RibbonTypeEnum.Floor_ModeWall => FloorPlanMode.Wall,
            RibbonTypeEnum.Floor_ModeStairs => FloorPlanMode.Stairs,
            _ => FloorPlanMode.Wall,
        };
    }
}

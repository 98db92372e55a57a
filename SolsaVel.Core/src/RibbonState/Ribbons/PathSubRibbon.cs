/*
 * Path-drawing ribbon. Build lists one item per path type plus a help item, and each path item's
 * active state compares its type with the view model's current path type. OnItemSelected sends the
 * chosen type back through ChangePathType. The IRibbonPath view model is held weakly; when it is
 * missing, Build returns no items and the current type reads as Dot2Dot. The help item instead
 * collapses the ribbon and raises OpenBrowserUrl with the paths help address.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolsaVel.Core.ViewModels.Measurement.Models;
using BravaFen;

namespace SolsaVel.Core.RibbonState.Ribbons
{
    public class PathSubRibbon : SubRibbon
    {
        private readonly WeakReference<IRibbonPath> _viewModel;
        private IRibbonPath ViewModel => _viewModel != null && _viewModel.TryGetTarget(out var target) ? target : null;

        /// <summary>
        /// Falls back to Dot2Dot when the view model is missing or has been collected.
        /// </summary>
        public BravodexPath.BravodexPathType CurrentPathType => ViewModel?.CurrentPathType ?? BravodexPath.BravodexPathType.Dot2Dot;
        /// <summary>
        /// With no view model, every path item reads as disabled.
        /// </summary>
        private bool CanChangePath => ViewModel?.CanChangePath ?? false;

        public PathSubRibbon(IRibbonViewModel viewModel)
        {
            // Leaves _viewModel null for any other view model type, so Build yields an empty list.
            if (viewModel is not IRibbonPath) return;
            _viewModel = new WeakReference<IRibbonPath>(viewModel as IRibbonPath);
        }

        public override List<RibbonItem> Build()
        {
            // Checked only at build time. Items built earlier keep their lambdas, which fall back
            // through CurrentPathType and CanChangePath if the view model is later collected.
            if (ViewModel == null) return new List<RibbonItem>();

            // The seven path items share the CanChangePath condition. The Trace item is also
            // active for SmoothTrace, which has no button of its own: selecting Trace sets Trace,
            // while either kind highlights it. The help item passes null for both functions.
            var items = new List<RibbonItem>
            {
                new RibbonItem(
                    item: RibbonTypeEnum.Paths_Dot2Dot,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanChangePath,
                    activeFunc: () => CurrentPathType == BravodexPath.BravodexPathType.Dot2Dot)
                ,
                new RibbonItem(
                    item: RibbonTypeEnum.Paths_Trace,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanChangePath,
                    activeFunc: () => CurrentPathType == BravodexPath.BravodexPathType.Trace || CurrentPathType == BravodexPath.BravodexPathType.SmoothTrace)
                ,
                new RibbonItem(
                    item: RibbonTypeEnum.Paths_Points,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanChangePath,
                    activeFunc: () => CurrentPathType == BravodexPath.BravodexPathType.PointsPath)
                ,
                new RibbonItem(
                    item: RibbonTypeEnum.Paths_Null,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanChangePath,
                    activeFunc: () => CurrentPathType == BravodexPath.BravodexPathType.Null)
                ,
                new RibbonItem(
                    item: RibbonTypeEnum.Paths_Wall,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanChangePath,
                    activeFunc: () => CurrentPathType == BravodexPath.BravodexPathType.Wall)
                ,
                new RibbonItem(
                    item: RibbonTypeEnum.Paths_Arc,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanChangePath,
                    activeFunc: () => CurrentPathType == BravodexPath.BravodexPathType.Arc)
                ,
                new RibbonItem(
                    item: RibbonTypeEnum.Paths_Circle,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanChangePath,
                    activeFunc: () => CurrentPathType == BravodexPath.BravodexPathType.Circle)
                ,
                new RibbonItem(
                    item: RibbonTypeEnum.Paths_Help ,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: null,
                    activeFunc: null)
            };

            return items;
        }

        protected override Task OnItemSelected(RibbonItem item)
        {
            // A null item passes this check; switching on its null Item then falls to default.
            if (item?.Enabled == false) return Task.CompletedTask;
            // Path type changes leave the ribbon expanded; only Help raises CollapseAllItems.
            switch (item?.Item)
            {
                case RibbonTypeEnum.Paths_Points:
                    ChangePathType(BravodexPath.BravodexPathType.PointsPath);
                    break;
                case RibbonTypeEnum.Paths_Dot2Dot:
                    ChangePathType(BravodexPath.BravodexPathType.Dot2Dot);
                    break;
                case RibbonTypeEnum.Paths_Trace:
                    ChangePathType(BravodexPath.BravodexPathType.Trace);
                    break;
                case RibbonTypeEnum.Paths_Arc:
                    ChangePathType(BravodexPath.BravodexPathType.Arc);
                    break;
                case RibbonTypeEnum.Paths_Circle:
                    ChangePathType(BravodexPath.BravodexPathType.Circle);
                    break;
                case RibbonTypeEnum.Paths_Wall:
                    ChangePathType(BravodexPath.BravodexPathType.Wall);
                    break;
                case RibbonTypeEnum.Paths_Null:
                    ChangePathType(BravodexPath.BravodexPathType.Null);
                    break;
                case RibbonTypeEnum.Paths_Help:
                    DoCollapseAllItems();
                    // Raises OpenBrowserUrl for subscribers to act on; this class opens nothing
                    // itself.
                    DoOpenBrowserUrl(Core.Services.BrowserService.PathsHelpUrl);
                    break;
                default:
                    break;
            }
            return Task.CompletedTask;
        }

        private void ChangePathType(BravodexPath.BravodexPathType path)
        {
            // Does nothing when the view model is unavailable.
            ViewModel?.OnChangePathType(path);
        }
    }
}

/*
 * Builds the View section of a ribbon for a measurement view model and turns item selections into
 * calls on that view model. The view model is held weakly, so every state and capability property
 * reads through it and falls back to false or a default once it is gone. Build decides which items
 * exist from the capability flags at build time, while the activeFunc and enabledFunc lambdas
 * re-read state each time they are evaluated. OnItemSelected routes each item type to a toggle,
 * and most of these first switch contours off.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Mvvm;
using SolsaVel.Core.Repositories;
using SolsaVel.Core.Repositories.Interfaces;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels;
using SolsaVel.Core.ViewModels.Measurement.Models;
using BravaFen;

namespace SolsaVel.Core.RibbonState.Ribbons
{
    public class ViewSubRibbon : SubRibbon
    {
        /// <summary>
        /// A weak reference keeps the ribbon from holding the view model alive; once the target is
        /// collected, ViewModel reads as null everywhere below.
        /// </summary>
        private readonly WeakReference<IRibbonView> _viewModel;

        private IRibbonView ViewModel => _viewModel.TryGetTarget(out var viewModel) ? viewModel : null;
        protected MeasurementMode Mode => ViewModel?.Mode ?? default;
        private ProjectionModeEnum ProjectionMode => ViewModel?.ProjectionMode ?? ProjectionModeEnum.PlanView;
        private MeasurementToggleOption CurrentArcCircleMode => ViewModel?.CurrentArcCircleMode ?? MeasurementToggleOption.Arc;
        private MeasurementToggleOption CurrentAnglesLinesMode => ViewModel?.CurrentAnglesLinesMode ?? MeasurementToggleOption.AnglesLines;

        private bool CanShowCrossSection => ViewModel?.CanShowCrossSection ?? false;
        private bool CanChangeProjection => ViewModel?.CanChangeProjection ?? false;
        private bool IsShowingVolume => ViewModel?.IsShowingVolume ?? false;
        private bool IsShowingContours => ViewModel?.IsShowingContours ?? false;

        private bool CanToggleDistanceMode => ViewModel?.CanToggleDistanceMode ?? false;
        private bool CanToggleVolume => ViewModel?.CanShowVolume ?? false;
        private bool CanToggleContours => ViewModel?.CanShowContours ?? false;
        private bool CanToggleCircleArc => ViewModel?.CanToggleCircleArc ?? false;
        private bool CanToggleAngles => ViewModel?.CanToggleAngles ?? false;

        public ViewSubRibbon(IRibbonViewModel viewModel)
        {
            // A view model that does not implement IRibbonView gets an empty weak reference, so
            // Build returns no items and the toggle calls do nothing.
            if (viewModel is not IRibbonView)
            {
                _viewModel = new WeakReference<IRibbonView>(null);
                return;
            }

            _viewModel = new WeakReference<IRibbonView>(viewModel as IRibbonView);
        }

        public override List<RibbonItem> Build()
        {
            if (ViewModel == null)
                return [];

            var items = new List<RibbonItem>();

            // Projection Options
            if (CanChangeProjection)
            {
                // The three projection items are mutually exclusive in their active state, and all
                // three show as inactive while volume or contours are displayed.
                items.Add(new RibbonItem(RibbonTypeEnum.View_Plan,
                    activeFunc: () => ProjectionMode == ProjectionModeEnum.PlanView && !IsShowingVolume && !IsShowingContours));
                items.Add(new RibbonItem(RibbonTypeEnum.View_Fit,
                    activeFunc: () => ProjectionMode == ProjectionModeEnum.BestFitPlane && !IsShowingVolume && !IsShowingContours));
                items.Add(new RibbonItem(RibbonTypeEnum.View_3D,
                    activeFunc: () => ProjectionMode == ProjectionModeEnum.Free3D && !IsShowingVolume && !IsShowingContours));

                // Whether the item is added is decided once here, while enabledFunc re-reads the
                // same flag when evaluated, so a later loss of the capability disables the item
                // until the next rebuild.
                if (CanToggleVolume)
                    items.Add(new RibbonItem(RibbonTypeEnum.View_Surface,
                        enabledFunc: () => CanToggleVolume,
                        activeFunc: () => IsShowingVolume && !IsShowingContours));

                if (CanToggleContours)
                    items.Add(new RibbonItem(RibbonTypeEnum.View_Contours,
                        enabledFunc: () => CanToggleContours,
                        activeFunc: () => IsShowingContours));

                // Cross section is left out while a measurement is in progress; when it is
                // present, it is enabled only while CanShowCrossSection holds.
                if (!IsDuringMeasurement)
                    items.Add(new RibbonItem(RibbonTypeEnum.View_CrossSection,
                        enabledFunc: () => CanShowCrossSection));
            }

            // Distance
            if (CanToggleDistanceMode)
            {
                // The active state reads the global MMO_Distance_Projection setting (0 for plan, 1
                // for gradient) rather than the view model, so any other value leaves both items
                // inactive.
                items.Add(new RibbonItem(RibbonTypeEnum.View_Distance_Plan,
                    activeFunc: () => MeasurementModeOptionSettings.MMO_Distance_Projection == 0));
                items.Add(new RibbonItem(RibbonTypeEnum.View_Distance_Gradient,
                    activeFunc: () => MeasurementModeOptionSettings.MMO_Distance_Projection == 1));
            }

            // Circle / Arc
            if (CanToggleCircleArc)
            {
                items.Add(new RibbonItem(RibbonTypeEnum.View_Circle,
                    activeFunc: () => CurrentArcCircleMode == MeasurementToggleOption.Circle));
                items.Add(new RibbonItem(RibbonTypeEnum.View_Arc,
                    activeFunc: () => CurrentArcCircleMode == MeasurementToggleOption.Arc));
            }

            // Angles
            if (CanToggleAngles)
            {
                items.Add(new RibbonItem(RibbonTypeEnum.View_Angle_Surface,
                    activeFunc: () => CurrentAnglesLinesMode == MeasurementToggleOption.AnglesSurfaces));
                items.Add(new RibbonItem(RibbonTypeEnum.View_Angle_Lines,
                    activeFunc: () => CurrentAnglesLinesMode == MeasurementToggleOption.AnglesLines));
            }

            // Help
            if (!IsDuringMeasurement)
                items.Add(new RibbonItem(RibbonTypeEnum.View_Help));

            return items;
        }

        protected override async Task OnItemSelected(RibbonItem item)
        {
            // A disabled item is ignored; a null item passes this check but matches no case below,
            // so nothing happens.
            if (item?.Enabled == false) return;
            switch (item?.Item)
            {
                case RibbonTypeEnum.View_Plan:
                case RibbonTypeEnum.View_Fit:
                case RibbonTypeEnum.View_3D:
                    ToggleViewProjection(item);
                    break;
                case RibbonTypeEnum.View_Distance_Plan:
                case RibbonTypeEnum.View_Distance_Gradient:
                    // Distance, circle/arc, angle, cross-section and surface selections each turn
                    // contours off first, if they are showing, before the new view is requested.
                    if (IsShowingContours) ToggleContoursView();
                    ToggleDistanceView(item.Item);
                    break;
                case RibbonTypeEnum.View_Circle:
                case RibbonTypeEnum.View_Arc:
                    if (IsShowingContours) ToggleContoursView();
                    ToggleCircleArcView(item.Item);
                    break;
                case RibbonTypeEnum.View_Angle_Surface:
                case RibbonTypeEnum.View_Angle_Lines:
                    if (IsShowingContours) ToggleContoursView();
                    ToggleAngleLinesView(item.Item);
                    break;
                case RibbonTypeEnum.View_CrossSection:
                    if (IsShowingContours) ToggleContoursView();
                    await OnShowCrossSectionCommand();
                    break;
                case RibbonTypeEnum.View_Surface:
                    if (IsShowingContours) ToggleContoursView();
                    // Surface only ever turns volume on, so selecting it while volume is already
                    // showing just collapses the ribbon.
                    ToggleSurfaceView();
                    DoCollapseAllItems();                    
                    break;
                case RibbonTypeEnum.View_Contours:
                    // Contours likewise only turn on: the view model toggle runs only when
                    // contours are not already showing.
                    if (!IsShowingContours) ViewModel?.ToggleContoursView();
                    DoCollapseAllItems();
                    break;
                case RibbonTypeEnum.View_Help:
                    // Help records an analytics event tagged with the View menu value before
                    // opening BrowserService.ViewHelpUrl.
                    AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedHelpTutorialEvent,
                        (AnalyticsConstants.Properties.MenuTypeProperty, AnalyticsConstants.Values.MenuHelpViewValue));
                    DoCollapseAllItems();
                    DoOpenBrowserUrl(BrowserService.ViewHelpUrl);
                    break;
            }
        }

        private void ToggleViewProjection(RibbonItem item)
        {     
            // Maps the selected item to a projection; any other type falls back to PlanView,
            // though only the three projection items reach this method from OnItemSelected.
            var toggleRequest = item.Item switch
            {
                RibbonTypeEnum.View_Plan => ProjectionModeEnum.PlanView,
                RibbonTypeEnum.View_Fit => ProjectionModeEnum.BestFitPlane,
                RibbonTypeEnum.View_3D => ProjectionModeEnum.Free3D,
                _ => ProjectionModeEnum.PlanView
            };

            ViewModel?.ToggleViewProjection(toggleRequest);
            // Of the selection handlers, only the projection toggle also refreshes the ribbon
            // after collapsing it.
            DoCollapseAllItems();
            DoRefreshRibbon();
        }

        private void ToggleDistanceView(RibbonTypeEnum? type)
        {
            // A null type falls back to the gradient mode; the two helpers below fall back to Arc
            // and to angle lines in the same way.
            ViewModel?.ToggleDistanceView(type ?? RibbonTypeEnum.View_Distance_Gradient);
        }

        private void ToggleCircleArcView(RibbonTypeEnum? type)
        {
            ViewModel?.ToggleCircleArcView(type ?? RibbonTypeEnum.View_Arc);
        }

        private void ToggleAngleLinesView(RibbonTypeEnum? type)
        {
            ViewModel?.ToggleAngleLinesView(type ?? RibbonTypeEnum.View_Angle_Lines);
        }

        private void ToggleSurfaceView()
        {
            // Calls the view model only when volume is not already showing, so repeated Surface
            // selections leave it untouched.
            if (ViewModel?.IsShowingVolume != true)
                ViewModel?.ToggleVolumeView();         
        }

        private void ToggleContoursView()
        {
            // The opposite guard: this helper acts only while contours are showing, which is how
            // the other selections clear contours first.
            if (ViewModel?.IsShowingContours == true)
                ViewModel?.ToggleContoursView();
        }

        private async Task OnShowCrossSectionCommand()
        {
            // The selection is cleared before the capability check, so it is cleared even when no
            // cross section can be shown.
            DoClearRibbonSelection();
            if (CanShowCrossSection)
                await (ViewModel?.OnShowCrossSectionCommand(viaFab: false) ?? Task.CompletedTask);
        }
    }
}

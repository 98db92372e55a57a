/*
 * Builds and handles the floor-plan editing ribbon. Build turns the current selection state of an
 * IRibbonFloor view model into a list of ribbon items, and OnItemSelected routes a chosen item
 * back to that view model. The view model is held only weakly and is re-read on every access, so
 * each Can* property and each lambda in Build queries live state. Build adds most items only if
 * their condition holds when it runs, so the list reflects the selection at that moment.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolsaVel.Core.ViewModels.Measurement.Models;
using SolsaVel.Core.Settings;
using SytaRia.Model.Outputs.Walls;
using SolsaVel.Core.GarneRio.Post;

namespace SolsaVel.Core.RibbonState.Ribbons
{
    public class FloorSubRibbon : SubRibbon
    {
        /// <summary>
        /// Held weakly so this ribbon does not keep the view model alive; it stays null when the
        /// constructor's argument does not implement IRibbonFloor.
        /// </summary>
        private readonly WeakReference<IRibbonFloor> _viewModel;
        /// <summary>
        /// Yields null both when no reference was stored and once the target has been collected,
        /// which is why every use below goes through ?. or a null check.
        /// </summary>
        private IRibbonFloor ViewModel => _viewModel != null && _viewModel.TryGetTarget(out var target) ? target : null;

        /// <summary>
        /// Adding a room is offered only while the selection is a Door.
        /// </summary>
        private bool CanAddRoom => ViewModel?.CurrentSelection is Door;
        private bool CanChangeStyle => ViewModel?.CurrentSelection != null;
        /// <summary>
        /// Orientation applies to doors, windows and stair openings; any other selection type, or
        /// no selection, gives false.
        /// </summary>
        private bool CanChangeOrientation =>
            ViewModel?.CurrentSelection is Door ||
            ViewModel?.CurrentSelection is Window ||
            ViewModel?.CurrentSelection is StairOpening;
        private bool CanChangeRoomColour => ViewModel?.CurrentRoomSelection != null;
        private bool CanReplayMeasurement => FeatureToggle.CanReplayMeasurement;
        /// <summary>
        /// Labels can be created only when nothing is selected; with no view model this also reads
        /// true, since null?.CurrentSelection is null.
        /// </summary>
        private bool CanAddLabels => ViewModel?.CurrentSelection == null;
        /// <summary>
        /// Editing and deleting both depend on a label being selected, so those two items appear
        /// and disappear together.
        /// </summary>
        private bool CanEditLabels => ViewModel?.CurrentLabelSelection != null;
        private bool CanDeleteLabels => ViewModel?.CurrentLabelSelection != null;

        public FloorSubRibbon(IRibbonViewModel viewModel)
        {
            // Any other view model leaves _viewModel null, so checks that read the view model see
            // null and OnItemSelected returns at once.
            if (viewModel is IRibbonFloor v)
                _viewModel = new WeakReference<IRibbonFloor>(v);
        }

        public override List<RibbonItem> Build()
        {
            // The enabledFunc lambdas re-read their property each time they are called, while
            // enabled: true is a fixed value. Add room is the only item always present; the others
            // are added only when the same condition is already true here.
            var items = new List<RibbonItem>
            {
                new RibbonItem(
                    item: RibbonTypeEnum.Floor_AddRoom,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanAddRoom)
            };
            
            if (CanAddLabels)
                items.Add(new RibbonItem(
                    item: RibbonTypeEnum.Floor_CreateLabel,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanAddLabels));

            if (CanEditLabels)
                items.Add(new RibbonItem(
                    item: RibbonTypeEnum.Floor_EditLabel,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanEditLabels));

            if (CanDeleteLabels)
                items.Add(new RibbonItem(
                    item: RibbonTypeEnum.Floor_DeleteLabel,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanDeleteLabels));
            
            // The style item carries both the icon chosen now and a function that recomputes it,
            // so a later change of feature type can yield a different icon.
            if (CanChangeStyle)
                items.Add(new RibbonItem(
                    item: RibbonTypeEnum.Floor_ChangeStyle,
                    enabled: true,
                    overrideIcon: CurrentStyleIcon(),
                    enabledFunc: () => CanChangeStyle,
                    overrideIconFunc: () => CurrentStyleIcon()));

            if (CanChangeOrientation)
                items.Add(new RibbonItem(
                    item: RibbonTypeEnum.Floor_Orientation,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanChangeOrientation));

            if (CanChangeRoomColour)
                items.Add(new RibbonItem(
                    item: RibbonTypeEnum.Floor_ChangeColour,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanChangeRoomColour));

            // Replay depends only on the feature toggle, not on the view model or the selection.
            if (CanReplayMeasurement)
                items.Add(new RibbonItem(
                    item: RibbonTypeEnum.Floor_Replay,
                    enabled: true,
                    overrideIcon: null,
                    enabledFunc: () => CanReplayMeasurement));

            return items;
        }

        /// <summary>
        /// Maps the selected feature type to its style icon; for example, Door_Double gives
        /// Floor_ChangeStyle_Double_Door. Any unlisted type gives null, as does a missing view
        /// model, because the null value falls to the discard arm.
        /// </summary>
        private RibbonTypeEnum? CurrentStyleIcon() => ViewModel?.SelectedFeatureType switch
        {
            FloorPlanFeatureType.Door_Single => RibbonTypeEnum.Floor_ChangeStyle_Single_Door,
            FloorPlanFeatureType.Door_Double => RibbonTypeEnum.Floor_ChangeStyle_Double_Door,
            FloorPlanFeatureType.Door_TwoThird => RibbonTypeEnum.Floor_ChangeStyle_Two_Third_Door,
            FloorPlanFeatureType.Door_French => RibbonTypeEnum.Floor_ChangeStyle_French_Door,
            FloorPlanFeatureType.Door_Patio => RibbonTypeEnum.Floor_ChangeStyle_Patio_Door,
            FloorPlanFeatureType.Door_Bifold => RibbonTypeEnum.Floor_ChangeStyle_Bifold_Door,
            FloorPlanFeatureType.Door_Open => RibbonTypeEnum.Floor_ChangeStyle_Open_Door,
            FloorPlanFeatureType.Window_DoubleOpening => RibbonTypeEnum.Floor_ChangeStyle_Double_Opening_Window,
            FloorPlanFeatureType.Wall_Default => RibbonTypeEnum.Floor_ChangeStyle_Default_Wall,
            FloorPlanFeatureType.Stairs_Default => RibbonTypeEnum.Floor_ChangeStyle_Default_Stairs,
            _ => null,
        };

        protected override async Task OnItemSelected(RibbonItem item)
        {
            // A disabled item stops here; a null item passes this check but becomes None below and
            // matches no case.
            if (item?.Enabled == false || ViewModel == null) return;
            var type = item?.Item ?? RibbonTypeEnum.None;
            // Every handled item first raises CollapseAllItems and then forwards to the view
            // model; unlisted types do nothing.
            switch (type)
            {
                case RibbonTypeEnum.Floor_Replay:
                    DoCollapseAllItems();
                    await ViewModel.ReplayMeasurement();
                    break;
                case RibbonTypeEnum.Floor_AddRoom:
                    DoCollapseAllItems();
                    await ViewModel.AddRoom();
                    break;
                case RibbonTypeEnum.Floor_ChangeStyle:
                    DoCollapseAllItems();
                    await OnChangeFeatureType();
                    break;
                case RibbonTypeEnum.Floor_Orientation:
                    DoCollapseAllItems();
                    // Orientation is the only synchronous action, so nothing is awaited here.
                    ViewModel.CycleOrientation();
                    break;
                case RibbonTypeEnum.Floor_ChangeColour:
                    DoCollapseAllItems();
                    await OnChangeRoomColour();
                    break;
                case RibbonTypeEnum.Floor_CreateLabel:
                    DoCollapseAllItems();
                    await OnCreateLabel();
                    break;
                case RibbonTypeEnum.Floor_EditLabel:
                    DoCollapseAllItems();
                    await OnEditLabel();
                    break;
                case RibbonTypeEnum.Floor_DeleteLabel:
                    DoCollapseAllItems();
                    await OnDeleteLabel();
                    break;
            }
        }

        /// <summary>
        /// These forward to the view model's handlers of the same name.
        /// </summary>
        private Task OnChangeFeatureType() => ViewModel?.OnChangeFeatureType();
        private Task OnChangeRoomColour() => ViewModel?.OnChangeRoomColour();
        private Task OnCreateLabel() => ViewModel?.OnCreateLabel();
        private Task OnEditLabel() => ViewModel?.OnEditLabel();
        private Task OnDeleteLabel() => ViewModel?.OnDeleteLabel();
    }
}

/*
 * Handles floor-plan ribbon actions by gathering input through the dialog or navigation service
 * and passing the result to the ISkiaFloorPlanRenderer given on each call. The colour, label edit
 * and label delete actions each await a dialog, and they change the renderer only when the user
 * supplies a value or confirms. SetFloorPlanMode reports the new mode through a callback. It then
 * rewrites the user tag on the last default point of the layer's result so that its start and end
 * tags match that mode. The class holds no state beyond the two injected services.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.Floorplan;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Dialogs.ColorPicker;
using SytaRia.Model.Outputs.Walls;
using MvvmCross.Navigation;
using System;
using SolsaVel.Core.Services;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.GarneRio.Models;
using BravaFen;
using SkiaSharp;
using Orientation = SolsaVel.Core.ViewModels.Dialogs.Orientation;

namespace SolsaVel.Core.RibbonState.Services
{
    public class RibbonFloorService : IRibbonFloorService
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IDialogService _dialogService;

        public RibbonFloorService(IMvxNavigationService navigationService, IDialogService dialogService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
        }

        public void ToggleOrientation(ISkiaFloorPlanRenderer floorPlanRenderer, Wall wall)
        {
            // A null renderer makes the call do nothing.
            if (floorPlanRenderer == null) return;
            floorPlanRenderer.CycleOrientation(wall);
        }

        public Task SelectFeatureType() => _navigationService.Navigate<MeasurementFloorPlanFeatureSelectionViewModel>();

        public async Task SelectRoomColour(ISkiaFloorPlanRenderer floorPlanRenderer)
        {
            // When the renderer is null, the current colour is null and the picker starts from a
            // colour built from a null hex.
            var currentRoomColor = floorPlanRenderer?.GetSelectedRoomColour();
            var selectedColor = new SelectableColor(currentRoomColor?.ToColor().ToHex());
            // A transparent room colour is shown as the picker's dedicated transparent entry
            // rather than as a hex value.
            if (currentRoomColor == (SKColorF)SKColors.Transparent) selectedColor = SelectableColor.Transparent;
            var newColour = await _dialogService.ShowColorPicker(SelectableColor.Transparent, selectedColor, Localisation.Floorplan_Room);
            // If the picker is cancelled or returns no main colour, the room colour is left
            // unchanged.
            if (newColour?.MainColour == null) return;

            // Choosing transparent removes the room colour instead of storing a transparent one.
            if (newColour?.IsTransparent ?? false)
                floorPlanRenderer?.RemoveRoomColour();
            else floorPlanRenderer?.SetRoomColour(Color.FromRgba(newColour.MainColour).ToSKColorF());
        }

        public async Task EditLabel(IRoomLabelController.LabelInformation label, ISkiaFloorPlanRenderer floorPlanRenderer)
        {
            // The input is prefilled with the label's current text, or with empty text when the
            // label is null.
            var text = await _dialogService.ShowInput(Localisation.Floorplan_Label_Text_Change_Title, Localisation.Floorplan_Label_Text_Change_Subtitle, Localisation.Floorplan_Label_Text_Change_Hint, Localisation.Common_Ok, Localisation.Common_Cancel, -1, label?.Text ?? string.Empty);
            // An empty result leaves the label unchanged, so this path can never set a label's
            // text to empty.
            if (!string.IsNullOrEmpty(text)) floorPlanRenderer.EditLabel(label, text);
        }

        public async Task DeleteLabel(IRoomLabelController.LabelInformation label, ISkiaFloorPlanRenderer floorPlanRenderer)
        {
            var shouldDelete = false;
            // Only the confirm callback sets shouldDelete, and no cancel callback is given, so the
            // label is deleted only after the user confirms and the dialog task completes.
            await _dialogService.ShowConfirmationCancelAsync(Localisation.Floorplan_Label_Delete_Title, string.Format(Localisation.Floorplan_Label_Delete_Subtitle, label.Text), Localisation.Common_Delete, Localisation.Common_Cancel, DialogIcon.None, () =>
            {
                shouldDelete = true;
                return Task.CompletedTask;
            }, null, Orientation.Vertical, false, ButtonStyle.Negative);
            if (shouldDelete) floorPlanRenderer.DeleteLabel(label);
        }

        public void SetFeatureType(ISkiaFloorPlanRenderer floorPlanRenderer, Wall wall, FloorPlanFeatureType type)
        {
            if (floorPlanRenderer == null) return;

            floorPlanRenderer.SetFeatureType(wall, type);
        }

        public void SetFloorPlanMode(FloorPlanMode mode, MeasurementResultLayer layer, Action<FloorPlanMode> onSetMode)
        {
            try
            {
                // The mode is reported first, so the callback still runs when the layer has no
                // default points or when tag processing throws later.
                onSetMode?.Invoke(mode);

                // Only default points are used, and a null or empty set stops the method with no
                // tag change.
                var defaultIndex = layer?.Result?.Points?.Where(x => x.IsDefaultPoint())?.ToList();
                if (defaultIndex?.Any() != true) return;

                // The last default point holds the active tags and receives the rewritten tag.
                var activeTagsPoint = defaultIndex[^1];
                if (activeTagsPoint == null) return;

                // The search covers the default points, including the active one. The last point
                // whose tag contains a start tag supplies the tags that SafeAddEndTag compares
                // against.
                var lastEndTagPoint = defaultIndex?.LastOrDefault(x => !string.IsNullOrEmpty(x.UserTag) && x.UserTag.ContainsStartTag());

                var activeTags = activeTagsPoint?.UserTag?.GetTags() ?? new List<string>();
                var endTags = lastEndTagPoint?.UserTag?.GetTags() ?? new List<string>();

                // ensure we clean up any previous start tags added
                activeTags.RemoveErroneousStartTags(mode);

                activeTags.SafeAddStartTag(mode);

                activeTags.SafeAddEndTag(endTags, mode);

                activeTags.RemoveTagPairings();

                // Blank entries are removed last so that none of them reach the joined tag string.
                activeTags.RemoveAll(string.IsNullOrWhiteSpace);

                var tagString = activeTags.ToTagString();

                Logger.Singleton.Trace("TakeMeasurementViewModel.SetFloorPlanMode", $"Set FloorPlan Mode [{mode}] -> {tagString}");

                // Only the last default point's tag is replaced; the other points keep their tags.
                layer.Result.SetUserTag(activeTagsPoint, tagString);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so callers never see the failure, and the
                // mode already passed to the callback stays in effect.
                Logger.Singleton.Error("RibbonFloorService.SetFloorPlanMode", $"Error processing Door/Window/Stairs/Wall tags -> {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }
        }
    }
}

/*
 * Builds the edit ribbon and turns the user's picks on it into calls on an edit view model. The
 * view model is held only through a weak reference, and every capability check and action goes
 * through the ViewModel getter, which yields null once the target is gone. Build chooses items
 * from the current measurement mode and a feature toggle. OnItemSelected first runs the base
 * handler and then sends each item type to a small wrapper. The square-up level shown to the user
 * is worked out from the selected layer's square-up angle.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Messages;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Measurement.Models;
using BravaFen;
using MvvmCross;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.RibbonState.Ribbons
{
    public class EditSubRibbon : EditBasicSubRibbon
    {
        /// <summary>
        /// Weak so this ribbon does not keep the view model alive; it stays null when the view
        /// model passed in is not an IRibbonEdit.
        /// </summary>
        private readonly System.WeakReference<IRibbonEdit> _viewModel;
		/// <summary>
		/// Returns null both when no edit view model was given and when the referenced one has been
		/// collected, so callers must handle null.
		/// </summary>
		private IRibbonEdit ViewModel
        {
            get
            {
                if (_viewModel != null && _viewModel.TryGetTarget(out var ribbonEdit))
                {
                    return ribbonEdit;
                }

                return null;
            }
        }

        /// <summary>
        /// Each capability reads false when there is no view model, which keeps the matching items
        /// disabled instead of throwing.
        /// </summary>
        private bool CanExtrapolateCorner => ViewModel?.CanExtrapolateCorner ?? false;
        private bool CanComplete => ViewModel?.CanComplete ?? false;
        private bool CanSetUserTag => ViewModel?.CanSetUserTag() ?? false;
        private bool CanShowVolume => ViewModel?.CanShowVolume ?? false;
        private bool CanSquareUp => ViewModel?.CanSquareUp ?? false;
        private bool CanEditBackground => ViewModel?.CanEditBackground ?? false;
        private bool CanAutoIgnore => ViewModel?.CanAutoIgnore ?? false;
        private bool CanEditStartPoint => ViewModel?.CanEditStartPoint ?? false;
        private bool CanEditPaths => ViewModel?.CanEditPaths ?? false;
        private bool CanInterpolateZ => ViewModel?.CanInterpolateZ ?? false;

        public EditSubRibbon(IRibbonViewModel viewModel)
            :base(viewModel)
        {
            // If the view model is not an IRibbonEdit, the field stays null and Build later
            // returns an empty list.
            if (viewModel is IRibbonEdit ribbonViewModel) _viewModel = new System.WeakReference<IRibbonEdit>(ribbonViewModel);
        }

		public override List<RibbonItem> Build()
		{
            // With no live view model no items are offered at all, not even Help.
            if (ViewModel == null) return new List<RibbonItem>();

			var ribbonItems = new List<RibbonItem>();

			// Items that act on layers and paths appear only in that mode; their lambdas read the
			// view model state each time they are called, not once at build time.
			if (BravodexModesHelper.IsLayerAndPathsMode(Mode))
            {
                ribbonItems.Add(new RibbonItem(RibbonTypeEnum.Edit_CompleteTool, true, true, null, () => CanComplete, null, () => CompleteToolActive()));
                // The four sub-items are Off, Low, Medium and High, and one of them is marked by
                // comparing the current layer's level index with 0 to 3.
                ribbonItems.Add(new RibbonItem(RibbonTypeEnum.Edit_SquareUp, true, true, null, () => CanSquareUp).WithSubItems(new List<RibbonItem>()
                {
                    new RibbonItem(RibbonTypeEnum.Edit_SquareUp_Off, true, true, null, null, () => GetSquareUpIndexForCurrentLayer() == 0),
                    new RibbonItem(RibbonTypeEnum.Edit_SquareUp_Low, true, true, null, null, () => GetSquareUpIndexForCurrentLayer() == 1),
                    new RibbonItem(RibbonTypeEnum.Edit_SquareUp_Med, true, true, null, null, () => GetSquareUpIndexForCurrentLayer() == 2),
                    new RibbonItem(RibbonTypeEnum.Edit_SquareUp_High, true, true, null, null, () => GetSquareUpIndexForCurrentLayer() == 3)
                }, SelectRibbonItemCommand).WithTooltipFunc(GetSquareUpTooltipText));
                ribbonItems.Add(new RibbonItem(RibbonTypeEnum.Edit_CutAndFill, true, true, null, () => CanShowVolume));
                ribbonItems.Add(new RibbonItem(RibbonTypeEnum.Edit_Depth, true, true, null, () => CanShowVolume));
                ribbonItems.Add(new RibbonItem(RibbonTypeEnum.Edit_EditBackground, true, true, null, () => CanEditBackground));
                ribbonItems.Add(new RibbonItem(RibbonTypeEnum.Edit_EditLabel, true, true, null, () => CanSetUserTag));
                ribbonItems.Add(new RibbonItem(RibbonTypeEnum.Edit_ExtrapolateCorner, true, true, null, () => CanExtrapolateCorner, null, () => IsSelectedPointExtrapolated()));
            }
            // Ignore toggling is left out in angle, distance and target modes; it sits between the
            // two layer-and-paths groups, which sets its place in the list.
            if (!BravodexModesHelper.IsAngleMode(Mode) && !BravodexModesHelper.IsDistanceMode(Mode) && !BravodexModesHelper.IsTargetMode(Mode))
                ribbonItems.Add(new RibbonItem(RibbonTypeEnum.Edit_ToggleIgnore, true, true, null, () => CanToggleIgnorePoint, null, () => CurrentIgnorePoint));
			if (BravodexModesHelper.IsLayerAndPathsMode(Mode))
            {
                ribbonItems.Add(new RibbonItem(RibbonTypeEnum.Edit_AutoIgnore, true, true, null, () => CanAutoIgnore));
                ribbonItems.Add(new RibbonItem(RibbonTypeEnum.Edit_StartPoint, true, true, null, () => CanEditStartPoint));
                ribbonItems.Add(new RibbonItem(RibbonTypeEnum.Edit_Paths, true, true, null, () => CanEditPaths));
            }
            // The interpolate-Z tool appears only while its feature toggle is on, whatever the
            // mode.
            if (FeatureToggle.InterpolateZToolEnabled)
                ribbonItems.Add(new RibbonItem(RibbonTypeEnum.Edit_InterpolateZ, true, true, null, () => CanInterpolateZ, null, () => InterpolateZToolActive()));
            // Help is added in every mode and always comes last.
            ribbonItems.Add(new RibbonItem(RibbonTypeEnum.Edit_Help, true, true));

			return ribbonItems;
		}

        /// <summary>
        /// The base handler is awaited first, so it sees every selection, disabled ones included,
        /// before this method acts.
        /// </summary>
        protected override async Task OnItemSelected(RibbonItem item)
		{
            await base.OnItemSelected(item);

            // Disabled items stop here; a null item gets through but its null type matches no
            // case.
            if (item?.Enabled == false) return;
			var type = item?.Item;
			switch (type)
			{
                case RibbonTypeEnum.Edit_AutoIgnore:
                    DoCollapseAllItems();
                    ToggleAutoIgnore();
                    break;
                case RibbonTypeEnum.Edit_CompleteTool:
                    DoCollapseAllItems();
                    await OnToggleCompleteTool();
                    break;
                case RibbonTypeEnum.Edit_ExtrapolateCorner:
                    DoCollapseAllItems();
                    OnExtrapolateCorner();
                    break;
                case RibbonTypeEnum.Edit_InterpolateZ:
                    DoCollapseAllItems();
                    ToggleInterpolateZTool();
                    break;
				case RibbonTypeEnum.Edit_CutAndFill:
                    DoCollapseAllItems();
					DoClearRibbonSelection();
                    await OnShowCutAndFill();
					break;
                case RibbonTypeEnum.Edit_Depth:
                    DoCollapseAllItems();
					DoClearRibbonSelection();
					await OnShowDepthMode();
					break;
                case RibbonTypeEnum.Edit_EditBackground:
                    DoCollapseAllItems();
					DoClearRibbonSelection();
					await OnEditBackground();
					break;
                case RibbonTypeEnum.Edit_EditLabel:
                    DoCollapseAllItems();
					await OnEditTag();
					break;
				case RibbonTypeEnum.Edit_Paths:
                    DoCollapseAllItems();
					await OnShowPathsCommand();
					break;
				case RibbonTypeEnum.Edit_Reset:
                    DoCollapseAllItems();
                    ResetEdits();
                    break;
				// The square-up item only opens or closes its list of levels; picking a level is
				// handled by the sub-item cases.
				case RibbonTypeEnum.Edit_SquareUp:
                    if (!item.IsExpanded)
                    {
                        DoExpandItem(item);
                    } else
                    {
                        DoCollapseAllItems();
                    }
					break;
                // Level picks do not collapse the ribbon, so the open list stays visible after a
                // strength is chosen.
                case RibbonTypeEnum.Edit_SquareUp_Off:
                case RibbonTypeEnum.Edit_SquareUp_Low:
                case RibbonTypeEnum.Edit_SquareUp_Med:
                case RibbonTypeEnum.Edit_SquareUp_High:
                    SetSquareUp(type);
                    break;
                case RibbonTypeEnum.Edit_StartPoint:
                    DoCollapseAllItems();
                    await OnShowSetStartPointCommand();
                    break;
				case RibbonTypeEnum.Edit_Help:
					// The analytics event is recorded before the ribbon collapses and the edit
					// help page opens.
					AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedHelpTutorialEvent, (AnalyticsConstants.Properties.MenuTypeProperty, AnalyticsConstants.Values.MenuHelpEditValue));
					DoCollapseAllItems();
					DoOpenBrowserUrl(BrowserService.EditHelpUrl);
					break;
			}
		}

		private Task OnShowPathsCommand()
		{
			DoClearRibbonSelection();
			return ViewModel?.OnShowPathsCommand();
		}

        private Task OnShowSetStartPointCommand()
		{
			DoClearRibbonSelection();
            return ViewModel?.OnShowSetStartPointCommand();
		}

		/// <summary>
		/// Checks the capability again at the moment of the click, because it may have changed
		/// since the item was drawn.
		/// </summary>
		private void OnExtrapolateCorner()
		{
			if (CanExtrapolateCorner)
                ViewModel?.ToggleExtrapolatedCorner();
		}


        /// <summary>
        /// False when no layer is selected; otherwise true only if that layer holds the complete
        /// tool.
        /// </summary>
        private bool CompleteToolActive() => ViewModel.GetSelectedLayer()?.HasTool<BravodexCompleteTool>() ?? false;

        /// <summary>
        /// Same check as above, but for the flight-point Z interpolation tool.
        /// </summary>
        private bool InterpolateZToolActive() => ViewModel.GetSelectedLayer()?.HasTool<BravodexFlightPointZInterpTool>() ?? false;

        /// <summary>
        /// False when there is no view model or no selected point.
        /// </summary>
        private bool IsSelectedPointExtrapolated() => ViewModel?.GetSelectedPoint()?.IsExtrapolated ?? false;

		private Task OnToggleCompleteTool() => ViewModel?.ToggleCompleteTool();

		private Task OnEditBackground() => ViewModel?.OnEditBackground();

		private Task OnShowCutAndFill() => ViewModel?.OnShowCutAndFill();

		private Task OnShowDepthMode() => ViewModel?.OnShowDepthMode();

		private Task OnEditTag() => ViewModel?.OnEditTag();

		private void ResetEdits()
		{
            ViewModel?.ResetEdits();
		}

		private void ToggleAutoIgnore()
		{
            ViewModel?.ToggleAutoIgnore();
		}

		private void ToggleInterpolateZTool()
		{
			ViewModel?.ToggleInterpolateZTool();
		}

        /// <summary>
        /// A null type falls back to Off, so the view model always gets a concrete level.
        /// </summary>
        private void SetSquareUp(RibbonTypeEnum? type)
		{
            ViewModel?.ToggleSquareUp(type ?? RibbonTypeEnum.Edit_SquareUp_Off);
		}

        /// <summary>
        /// Maps the selected layer's square-up angle to a level index, with 0 meaning off.
        /// </summary>
        private int GetSquareUpIndexForCurrentLayer() {
            var selectedLayer = ViewModel?.GetSelectedLayer();
            var squareUp = selectedLayer?.Result?.GetSquareUpAngle();
            // A missing layer, a missing result or an angle of zero all count as off.
            if (squareUp == null || squareUp == 0) return 0;
            for (var i = 0; i < MeasurementModeOptionSettings.SquareUpStrengths.Length; i++) {
                // Returns one plus the first strength that the angle does not exceed; with three
                // strengths, an angle above the first but at most the second gives 2.
                if (squareUp <= MeasurementModeOptionSettings.SquareUpStrengths[i]) return i + 1;
            }
            // An angle above every strength is capped at the top level, which is the number of
            // strengths.
            return MeasurementModeOptionSettings.SquareUpStrengths.Length;
        }

        /// <summary>
        /// Tooltip text for the current level; any index outside 0 to 3 gives an empty string.
        /// </summary>
        private string GetSquareUpTooltipText() {
            var level = GetSquareUpIndexForCurrentLayer();
            return level switch {
                0 => Localisation.Tools_Square_Up_Off,
                1 => Localisation.Tools_Square_Up_Low,
                2 => Localisation.Tools_Square_Up_Medium,
                3 => Localisation.Tools_Square_Up_High,
                _ => string.Empty
            };
        }
    }
}

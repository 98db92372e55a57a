/*
 * Builds the file ribbon and sends open, save, import, export and help picks to a file view model
 * held through a weak reference. Build fixes the save-dependent items' enabled state when it runs.
 * OnItemSelected collapses and clears the ribbon before starting each action.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SolsaVel.Core.Services;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Measurement.Models;

namespace SolsaVel.Core.RibbonState.Ribbons
{
    public class FileSubRibbon : SubRibbon
    {
        /// <summary>
        /// Stays null when the view model passed in is not an IRibbonFile, so Build then returns an
        /// empty list.
        /// </summary>
        private readonly System.WeakReference<IRibbonFile> _viewModel;
        private IRibbonFile ViewModel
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
        /// False when no view model is available.
        /// </summary>
        private bool CanSave => ViewModel?.CanSave ?? false;

        public FileSubRibbon(IRibbonViewModel viewModel)
        {
            if (viewModel is IRibbonFile ribbonViewModel) _viewModel = new System.WeakReference<IRibbonFile>(ribbonViewModel);
        }

		public override List<RibbonItem> Build()
        {
            if (ViewModel == null) return new List<RibbonItem>();

			// Save and Export take CanSave as a value read now, so their enabled state changes
			// only when Build runs again.
			var ribbonItems = new List<RibbonItem>
			{
				new RibbonItem(RibbonTypeEnum.File_Open, true, true),
                new RibbonItem(RibbonTypeEnum.File_Save, CanSave, true),
                new RibbonItem(RibbonTypeEnum.File_Export, CanSave, true),
				new RibbonItem(RibbonTypeEnum.File_Import, true, true),
                new RibbonItem(RibbonTypeEnum.File_Multi_Export, true, true),
				new RibbonItem(RibbonTypeEnum.File_Help, true, true)
			};
			return ribbonItems;
		}

		protected override async Task OnItemSelected(RibbonItem item)
		{
            // Disabled items are ignored; a null item has a null type and matches no case.
            if (item?.Enabled == false) return;
            var type = item?.Item;
			switch (type)
			{
				case RibbonTypeEnum.File_Open:
					DoCollapseAllItems();
					DoClearRibbonSelection();
					await OnLoadMeasurement();
					break;
                case RibbonTypeEnum.File_Save:
                    DoCollapseAllItems();
                    DoClearRibbonSelection();
                    await OnSaveMeasurement();
                    break;
				case RibbonTypeEnum.File_Import:
					DoCollapseAllItems();
					DoClearRibbonSelection();
					await OnImportMeasurement();
					break;
				case RibbonTypeEnum.File_Export:
					DoCollapseAllItems();
					DoClearRibbonSelection();
					await OnExportMeasurements();
					break;
                case RibbonTypeEnum.File_Multi_Export:
                    DoCollapseAllItems();
                    DoClearRibbonSelection();
                    // Multi-export uses the same view model call as Export, but with the flag set
                    // to true.
                    await OnExportMeasurements(true);
                    break;
                case RibbonTypeEnum.File_Help:
					AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedHelpTutorialEvent, (AnalyticsConstants.Properties.MenuTypeProperty, AnalyticsConstants.Values.MenuHelpFileValue));
					DoCollapseAllItems();
                    DoClearRibbonSelection();
                    DoOpenBrowserUrl(BrowserService.FileHelpUrl);
					break;
			}
		}

		/// <summary>
		/// Checks CanSave again when the action runs and returns a completed task if saving is not
		/// allowed; it passes null for the second argument.
		/// </summary>
		private Task OnSaveMeasurement(SaveTypeEnum saveType = SaveTypeEnum.Save) => CanSave ? ViewModel?.OnSaveMeasurement(saveType, null) : Task.CompletedTask;

		private Task OnLoadMeasurement() => ViewModel?.OnLoadMeasurement();

		private Task OnImportMeasurement() => ViewModel?.OnImportMeasurement();

		private Task OnExportMeasurements(bool multiExport = false) => ViewModel?.OnExportMeasurements(multiExport);
	}
}

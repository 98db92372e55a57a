/*
 * Tracks the state of a ribbon toolbar: which sub-ribbon is open, the items it shows, whether the
 * ribbon is hidden and which item index the view should start at. ShowRibbon picks a ribbon type
 * and calls Build, which creates the sub-ribbon and wires its events back into this class; the
 * sub-ribbon's items then replace the contents of RibbonItems. Views bind to the Is...Open flags
 * and listen to the two interactions to redraw a single item or a range of items. The view model
 * is held through a weak reference and looked up on each use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Logging;
using SolsaVel.Core.RibbonState.Ribbons;
using SolsaVel.Core.Services;
using SolsaVel.Core.ViewModels.Measurement.Models;
using SolsaVel.Core.Extensions;

namespace SolsaVel.Core.RibbonState
{
	public class Ribbon : MvxNotifyPropertyChanged, IRibbon, IDisposable
	{
		private BravodexObservableCollection<RibbonItem> _ribbonItems = new BravodexObservableCollection<RibbonItem>();
		/// <summary>
		/// Starts hidden and only becomes visible once ShowRibbon has built a ribbon with at least
		/// one item.
		/// </summary>
		private bool _ribbonIsHidden = true;
		/// <summary>
		/// Stays -1 until ShowRibbon chooses a start index.
		/// </summary>
		private int _startRibbonIndex = -1;

		private IDeviceInfoService _deviceInfoService;
		private SubRibbon _currentRibbon;
		private IMvxCommand<RibbonTypeEnum> _showRibbonCommand;
		private IMvxAsyncCommand<RibbonItem> _selectRibbonItemCommand;
		private MvxInteraction<int> _ribbonRefreshAction;
		private MvxInteraction<Tuple<int, int>> _ribbonRangeRefreshAction;

		public Ribbon(IRibbonViewModel viewModel)
		{
			// A weak reference, so this ribbon does not keep the view model alive.
			_viewModel = new WeakReference<IRibbonViewModel>(viewModel);
		}

		public void Dispose()
		{
			_viewModel = null;
		}

		/// <summary>
		/// Resolved from the MvvmCross IoC container on first use, then cached.
		/// </summary>
		private IDeviceInfoService DeviceInfoService => _deviceInfoService ?? (_deviceInfoService = Mvx.IoCProvider.Resolve<IDeviceInfoService>());

		private WeakReference<IRibbonViewModel> _viewModel;
		private IRibbonViewModel ViewModel
		{
			get
			{
				// Yields null once the view model has been collected.
				if (_viewModel.TryGetTarget(out var vm)) return vm;
				return null;
			}
		}

		public SubRibbon CurrentRibbon
		{
			get => _currentRibbon;
			private set
			{
				// Each Is...Open flag is computed from the type of this value, so all of them are
				// re-raised on every change, including a change to null.
				_currentRibbon = value;
				//Make sure the relevant flags are triggered to update the buttons 
				RaisePropertyChanged(() => IsViewRibbonOpen);
				RaisePropertyChanged(() => IsPathRibbonOpen);
				RaisePropertyChanged(() => IsFileRibbonOpen);
				RaisePropertyChanged(() => IsEditRibbonOpen);
				RaisePropertyChanged(() => IsLayerRibbonOpen);
				RaisePropertyChanged(() => IsFloorRibbonOpen);
			}
		}

		public BravodexObservableCollection<RibbonItem> RibbonItems
		{
			get => _ribbonItems;
			private set => SetProperty(ref _ribbonItems, value);
		}

		public bool RibbonIsHidden
		{
			get => _ribbonIsHidden;
			private set => SetProperty(ref _ribbonIsHidden, value);
		}

		public bool IsViewRibbonOpen => CurrentRibbon is ViewSubRibbon;

		/// <summary>
		/// The Path button shows as open for both the path ribbon and the floor-measurement ribbon.
		/// </summary>
		public bool IsPathRibbonOpen => (CurrentRibbon is PathSubRibbon || CurrentRibbon is MeasureFloorSubRibbon);

		public bool IsEditRibbonOpen => CurrentRibbon is EditBasicSubRibbon;

		public bool IsFileRibbonOpen => CurrentRibbon is FileSubRibbon;
		
		public bool IsLayerRibbonOpen => CurrentRibbon is LayersSubRibbon;
		
		public bool IsFloorRibbonOpen => CurrentRibbon is FloorSubRibbon;

		public IMvxCommand<RibbonTypeEnum> ShowRibbonCommand => _showRibbonCommand ?? (_showRibbonCommand = new MvxCommand<RibbonTypeEnum>(e => ShowRibbon(e)));

		public IMvxAsyncCommand<RibbonItem> SelectRibbonItemCommand => _selectRibbonItemCommand ?? (_selectRibbonItemCommand = new MvxAsyncCommand<RibbonItem>(OnItemSelected));

		public MvxInteraction<int> RibbonRefreshAction => _ribbonRefreshAction ?? (_ribbonRefreshAction = new MvxInteraction<int>()); //view should listen to this and do a RibbonListView.RefreshItem(int)

		/// <summary>
		/// Carries the first and last index of the items that reported a change in Refresh, and is
		/// raised on Android only.
		/// </summary>
		public MvxInteraction<Tuple<int, int>> RibbonRangeRefreshAction => _ribbonRangeRefreshAction ?? (_ribbonRangeRefreshAction = new MvxInteraction<Tuple<int, int>>());
		
		public int StartRibbonIndex
		{
			get => _startRibbonIndex;
			// Raises on every set, even when the value is unchanged, so the view can snap to the
			// same index again.
			set
			{
				_startRibbonIndex = value;
				RaisePropertyChanged(() => StartRibbonIndex);
			}
		}

		public void Close()
		{
			// Collapses first, because ClearRibbonSelection may empty the list, and the expanded
			// items must still be in it to get their refresh.
			CollapseAllRibbonItems();
			ClearRibbonSelection();
		}

		public void Refresh()
		{
			try
			{
				//a full refresh is too resource intensive for the floor ribbon
				if (CurrentRibbon is FloorSubRibbon)
				{
					// Builds a new floor sub-ribbon and swaps in its whole item list instead of
					// refreshing item by item; Build also resets CurrentRibbon and wires the new
					// ribbon's events.
					RibbonItems.ReplaceWith(Build(RibbonTypeEnum.Floor));
					return;
				}
				
				// Sentinels for the changed range. If items 2 and 5 report a change, the range
				// becomes (2, 5); if none do, both stay at their sentinels and nothing is raised.
				int firstIndex = int.MaxValue;
				int lastIndex = int.MinValue;

				int i = 0;
				foreach (var item in RibbonItems)
				{
					var needed = item.Refresh();
					if (needed && i > lastIndex) lastIndex = i;
					if (needed && i < firstIndex) firstIndex = i;

					i++;
				}

				// The range is raised on the main thread because the view handles it.
				if (DeviceInfoService.IsAndroid() && firstIndex < int.MaxValue && lastIndex > int.MinValue) InvokeOnMainThread(() =>
				{
					RibbonRangeRefreshAction?.Raise(new Tuple<int, int>(firstIndex, lastIndex));
				});

				// Only the path and floor flags are re-raised here, because the current ribbon has
				// not changed.
				RaisePropertyChanged(() => IsPathRibbonOpen);
				RaisePropertyChanged(() => IsFloorRibbonOpen);
			}
			catch (Exception e)
			{
				// Errors are logged and swallowed, so a failed refresh leaves the ribbon as it
				// was.
				Logger.Singleton.Error("Ribbon", $"Error refreshing ribbon {e.Message}");
				Logger.Singleton.LogSilentException(e);
			}
		}

		#region Command Callbacks
		public void ShowRibbon(RibbonTypeEnum ribbonType, bool forceOpen = false)
		{
			// In floorplan mode, the Edit button opens the floor ribbon instead.
			if (ribbonType == RibbonTypeEnum.Edit && ViewModel.Mode == GarneRio.Models.MeasurementMode.Floorplan) ribbonType = RibbonTypeEnum.Floor;
			
			// True when the requested type differs from the one now open; types not listed, such
			// as Layers, give false.
			var needsNewRibbon = ribbonType switch
			{
					RibbonTypeEnum.View => CurrentRibbon is not ViewSubRibbon ,
					RibbonTypeEnum.Edit => CurrentRibbon is not EditBasicSubRibbon,
					RibbonTypeEnum.File => CurrentRibbon is not FileSubRibbon,
					RibbonTypeEnum.Paths => CurrentRibbon is not PathSubRibbon,
					RibbonTypeEnum.Floor => CurrentRibbon is not FloorSubRibbon,
					RibbonTypeEnum.Floor_Measure => CurrentRibbon is not MeasureFloorSubRibbon,
					_ => false
			};

			// Asking again for the ribbon that is already open and visible toggles it shut. For
			// example, pressing View while the view ribbon is shown sets CurrentRibbon to null,
			// and the next line hides the ribbon; the items themselves are not cleared.
			needsNewRibbon = needsNewRibbon || RibbonIsHidden || forceOpen;
			
			if (needsNewRibbon) RibbonItems.ReplaceWith(Build(ribbonType));
			else CurrentRibbon = null;

			// The ribbon is hidden when there is no current sub-ribbon or it has no items.
			RibbonIsHidden = CurrentRibbon == null || RibbonItems == null || !RibbonItems.Any();
			
			// choose a good index to start at
			if(CurrentRibbon is PathSubRibbon pathSub) SnapRibbonIndexToPathType(pathSub.CurrentPathType);
			else if(!RibbonIsHidden) StartRibbonIndex = 0;
			
			// The layers ribbon shows its layers view model each time it is opened here.
			if (CurrentRibbon is LayersSubRibbon layersSubRibbon) layersSubRibbon.ShowLayersViewModel();
		}
		#endregion

		#region Private Methods
		private List<RibbonItem> Build(RibbonTypeEnum ribbonType)
		{
			// Sets CurrentRibbon as a side effect, which raises the open flags. A type with no
			// case throws NotImplementedException to the caller.
			CurrentRibbon = ribbonType switch
			{
				RibbonTypeEnum.View => new ViewSubRibbon(ViewModel),
				RibbonTypeEnum.Edit => ViewModel is IRibbonEdit ? new EditSubRibbon(ViewModel) : new EditBasicSubRibbon(ViewModel),
				RibbonTypeEnum.File => new FileSubRibbon(ViewModel),
				RibbonTypeEnum.Paths => new PathSubRibbon(ViewModel),
				RibbonTypeEnum.Layers => new LayersSubRibbon(ViewModel),
				RibbonTypeEnum.Floor => new FloorSubRibbon(ViewModel),
				RibbonTypeEnum.Floor_Measure => new MeasureFloorSubRibbon(ViewModel),
				_ => throw new NotImplementedException($"There is no implemented SubRibbon for the ribbon type {ribbonType}")
			};
			
			if (CurrentRibbon != null)
			{
				// Lets the new sub-ribbon drive this ribbon's selection, expansion, refresh and
				// browser requests through these handlers.
				CurrentRibbon.ClearRibbonSelection += (s, e) => ClearRibbonSelection();
				CurrentRibbon.CollapseAllItems += (s, e) => CollapseAllRibbonItems();
				CurrentRibbon.ExpandItem += (s, e) => ExpandItem(e);
				CurrentRibbon.RefreshRibbon += (s, e) => Refresh();
				CurrentRibbon.OpenBrowserUrl += (s, e) => { ViewModel?.OnBrowserOpenUrl(e); };
			}

			// Gives an empty list when there is no sub-ribbon.
			return CurrentRibbon?.Build() ?? new List<RibbonItem>();
		}
		
		private Task OnItemSelected(RibbonItem item)
		{
			// Item selection is handled entirely by the current sub-ribbon's command.
			return CurrentRibbon?.SelectRibbonItemCommand?.ExecuteAsync(item);
		}

		#region Refreshing specific items of the ribbon
		private void RefreshItem(RibbonItem item)
		{
			if (item == null) return;
			InvokeOnMainThread(() =>
			{
				// The index is looked up when the handler runs on the main thread, not when
				// RefreshItem is called.
				RibbonRefreshAction?.Raise(RibbonItems.IndexOf(item));
			});
		}
		#endregion

		private void SnapRibbonIndexToPathType(BravaFen.BravodexPath.BravodexPathType pathType)
		{
			// Maps the path type to the matching ribbon item; Trace and SmoothTrace share the
			// Trace item. Path types without a case leave StartRibbonIndex unchanged.
			int? newIdx = pathType switch
			{
				BravaFen.BravodexPath.BravodexPathType.PointsPath => RibbonItems.IndexOf(x => x.Item == RibbonTypeEnum.Paths_Points),
				BravaFen.BravodexPath.BravodexPathType.Dot2Dot => RibbonItems.IndexOf(x => x.Item == RibbonTypeEnum.Paths_Dot2Dot),
				BravaFen.BravodexPath.BravodexPathType.Trace or BravaFen.BravodexPath.BravodexPathType.SmoothTrace => RibbonItems.IndexOf(x => x.Item == RibbonTypeEnum.Paths_Trace),
				BravaFen.BravodexPath.BravodexPathType.Arc => RibbonItems.IndexOf(x => x.Item == RibbonTypeEnum.Paths_Arc),
				BravaFen.BravodexPath.BravodexPathType.Circle => RibbonItems.IndexOf(x => x.Item == RibbonTypeEnum.Paths_Circle),
				BravaFen.BravodexPath.BravodexPathType.Null => RibbonItems.IndexOf(x => x.Item == RibbonTypeEnum.Paths_Null),
				BravaFen.BravodexPath.BravodexPathType.Wall => RibbonItems.IndexOf(x => x.Item == RibbonTypeEnum.Paths_Wall),
				_ => null
			};
			
			if(newIdx.HasValue) StartRibbonIndex = newIdx.Value;
		}

		private void CollapseAllRibbonItems()
		{
			foreach (RibbonItem item in RibbonItems)
			{
				// Null items are skipped, and only items that are expanded are changed and
				// refreshed.
				if (item?.IsExpanded == true)
				{
					item.IsExpanded = false;
					RefreshItem(item);
				}
			}
		}

		private void ExpandItem(RibbonItem item)
		{
			// Already expanded items are left alone, which avoids a redundant redraw.
			if (!item.IsExpanded)
			{
				item.IsExpanded = true;
				RefreshItem(item);
			}
		}

		private void ClearRibbonSelection()
		{
			// On Android the item list is kept; elsewhere it is emptied. In both cases the ribbon
			// is hidden and no sub-ribbon stays current.
			if (!DeviceInfoService.IsAndroid()) RibbonItems?.Clear();
			RibbonIsHidden = true;
			CurrentRibbon = null;
		}
		#endregion
	}
}

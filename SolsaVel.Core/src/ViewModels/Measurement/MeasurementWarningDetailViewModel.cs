/*
 * Shows coach feedback items (errors, warnings and tips) one at a time, with an animated Skia
 * example for some types. Initialize filters the passed items, makes sure the selected item is in
 * the list, builds a title from the level counts, picks the current item and index, then sets
 * pagination, the hide-tip toggle and the renderer. HideTip works both ways: UpdateHideTipState
 * reads CoachSettings into it, and its setter writes back through SetHideTipState and publishes a
 * MeasurementTipSettingsChangedMessage. The renderer's OnExampleChanged event triggers a Redraw
 * notification so the view repaints through CanvasDrawCommand. CleanupSkia unsubscribes and
 * disposes the renderer before a new one is built or when the view finishes.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Models;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.SkiaLib.WarningExamples;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Utilities;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static SolsaVel.Core.Strings.Localisation;

namespace SolsaVel.Core.ViewModels.Measurement
{
	public class MeasurementWarningDetailViewModelParameter
	{
		public IFeedbackItem? SelectedFeedbackItem { get; set; }
		public List<IFeedbackItem> FeedbackItems { get; set; } = new List<IFeedbackItem>();
		public bool UsedStick { get; set; }
	}
	public class MeasurementWarningDetailViewModel : BaseViewModel<MeasurementWarningDetailViewModelParameter>, ISkiaViewModel
	{
		private readonly IMvxMessenger _messengerService;

		/// <summary>
		/// Last canvas size received by Draw; it is copied to the renderer and used to reset the
		/// scene.
		/// </summary>
		private SKImageInfo _imageInfo;
		private BaseWarningExampleRenderer? _skiaRenderer;
		private SkiaTheme? _skiaTheme;

		private string _title;
		private string _paginationText;
		private bool _canHideTip;
		private bool _hideTip;
		private IFeedbackItem? _currentFeedbackItem;

		/// <summary>
		/// Created together with _skiaRenderer, so it is null whenever the current item has no
		/// example renderer.
		/// </summary>
		protected SkiaSceneExtended? _skiaScene;

		private int _currentIndex = 0;
		protected bool _redraw = false;
		private bool _skiaVisible = false;

		private bool? _thumbsUpValue;

		public List<IFeedbackItem> FeedbackItems { get; set; } = new List<IFeedbackItem>();

		protected override bool CloseOnRestoreFromProcessDeath => true;

		public string Title
		{
			get => _title;
			set => SetProperty(ref _title, value);
		}
		public string PaginationText
		{
			get => _paginationText;
			set => SetProperty(ref _paginationText, value);
		}
		public bool CanHideTip
		{
			get => _canHideTip;
			set => SetProperty(ref _canHideTip, value);
		}
		public bool HideTip
		{
			get => _hideTip;
			set
			{
				SetProperty(ref _hideTip, value);
				SetHideTipState();
			}
		}
		public IFeedbackItem? CurrentFeedbackItem
		{
			get => _currentFeedbackItem;
			set => SetProperty(ref _currentFeedbackItem, value);
		}
		public SkiaSceneExtended? SkiaScene
		{
			get => _skiaScene;
			set => SetProperty(ref _skiaScene, value);
		}
		public bool Redraw
		{
			get => _redraw;
			// The setter raises no notification, so callers call RaisePropertyChanged themselves.
			// This forces a repaint even when the value is already true.
			set => _redraw = value;
		}
		public bool SkiaVisible
		{
			get => _skiaVisible;
			set => SetProperty(ref _skiaVisible, value);
		}
		public bool? ThumbsUpValue
		{
			get => _thumbsUpValue;
			set => SetProperty(ref _thumbsUpValue, value);
		}

		private IMvxCommand<Tuple<SKCanvas, SKImageInfo>>? _canvasDrawCommand;
		private IMvxCommand<string>? _selectThumbsValueCommand;

		public IMvxCommand<Tuple<SKCanvas, SKImageInfo>> CanvasDrawCommand => _canvasDrawCommand ?? (_canvasDrawCommand = new MvxCommand<Tuple<SKCanvas, SKImageInfo>>((t) => Draw(t.Item1, t.Item2)));
		public IMvxCommand<string> SelectThumbsValueCommand => _selectThumbsValueCommand ?? (_selectThumbsValueCommand = new MvxCommand<string>(SetThumbsValue));
		public GestureMode GestureMode => GestureMode.Canvas;
		/// <summary>
		/// No tap, resize or double-tap commands are provided; only drawing is wired up.
		/// </summary>
		public IMvxCommand<SKPoint> CanvasSingleTapCommand => null;
		public IMvxCommand<Tuple<int, int>> CanvasResizeCommand => null;
		public IMvxCommand CanvasDoubleTapCommand => null;

		public MeasurementWarningDetailViewModel(IMvxNavigationService navigationService, IMvxMessenger messengerService)
			: base(navigationService)
		{
			_messengerService = messengerService;
		}

		public override Task Initialize()
		{
			// With no items, it returns early without calling base.Initialize, so Title,
			// pagination and Skia state stay unset.
			if (Parameter?.FeedbackItems?.Any() != true)
			{
				return Task.CompletedTask;
			}
			// Nulls and Summary items are dropped first, and the rest then pass through
			// FilterFeedbackItems with CoachUtilities.PredicateRemoveUserRejectedTips.
			FeedbackItems = Parameter.FeedbackItems
				.Where(x => x != null && x.FeedbackType != FeedbackType.Summary)
				.ToList()
				.FilterFeedbackItems(CoachUtilities.PredicateRemoveUserRejectedTips);

			// If the selected item was filtered out, it is appended to the end so it can still be
			// shown. A null selection also enters this block, because Contains(null) is false, but
			// nothing is added.
			if (FeedbackItems == null || FeedbackItems.Contains(Parameter.SelectedFeedbackItem) == false)
			{
				if (FeedbackItems == null)
					FeedbackItems = new List<IFeedbackItem>();
				if (Parameter.SelectedFeedbackItem != null)
					FeedbackItems.Add(Parameter.SelectedFeedbackItem);
			}

			var onlyFeedback = FeedbackItems.FirstOrDefault();

			// With one item, the title comes from that item's level; any other level leaves Title
			// unset.
			if (FeedbackItems.Count == 1)
			{
				switch (onlyFeedback?.FeedbackLevel)
				{
					case FeedbackLevel.Error:
						Title = WarningLevel1;
						break;
					case FeedbackLevel.Warning:
						Title = WarningLevel2;
						break;
					case FeedbackLevel.Tip:
						Title = WarningLevel3;
						break;
				}
			}
			else
			{
				var errors = FeedbackItems.Count(x => x.FeedbackLevel == FeedbackLevel.Error && x.FeedbackType != FeedbackType.Summary);
				var warnings = FeedbackItems.Count(x => x.FeedbackLevel == FeedbackLevel.Warning && x.FeedbackType != FeedbackType.Summary);
				var tips = FeedbackItems.Count(x => x.FeedbackLevel == FeedbackLevel.Tip && x.FeedbackType != FeedbackType.Summary);
				var title = string.Empty;

				// The separator is empty until the title holds text, so no leading comma appears.
				// For example, 2 errors and 3 tips give the level-1 format with 2, then ", ", then
				// the level-3 format with 3.
				if (errors > 0)
					title = string.Join(string.IsNullOrEmpty(title) ? string.Empty : ", ", new string[] { title, string.Format(Warning_Level_1_Count_Format, errors) });
				if (warnings > 0)
					title = string.Join(string.IsNullOrEmpty(title) ? string.Empty : ", ", new string[] { title, string.Format(Warning_Level_2_Count_Format, warnings) });
				if (tips > 0)
					title = string.Join(string.IsNullOrEmpty(title) ? string.Empty : ", ", new string[] { title, string.Format(Warning_Level_3_Count_Format, tips) });

				Title = title;
			}

			// SelectedFeedbackItem is the warning that initially triggered the warning detail view
			// but if it is a Summary item, we set CurrentFeedbackItem to a relevant non-summary warning
			var selectedFeedbackItem = Parameter.SelectedFeedbackItem ?? onlyFeedback;
			if (selectedFeedbackItem?.FeedbackType == FeedbackType.Summary)
			{
				// This search uses the unfiltered Parameter.FeedbackItems, not the FeedbackItems
				// list built above.
				selectedFeedbackItem = Parameter.FeedbackItems.FirstOrDefault(x => x != null && x.FeedbackType != FeedbackType.Summary);
			}
			CurrentFeedbackItem = selectedFeedbackItem;

			// IndexOf returns -1 when the item is absent from FeedbackItems, and the pagination
			// text then shows 0 as its first number.
			_currentIndex = FeedbackItems.IndexOf(selectedFeedbackItem);

			UpdatePaginationState();
			// Setting HideTip here runs its setter. For a tip item, that writes the same
			// CoachSettings value back and publishes the settings message.
			UpdateHideTipState();

			SetSkiaState();

			return base.Initialize();
		}

		public override void ViewAppearanceChanged()
		{
			base.ViewAppearanceChanged();

			// The theme may have changed, so the renderer rebuilds its theming and a repaint is
			// requested.
			_skiaRenderer?.RebuildTheming();
			RaisePropertyChanged(() => Redraw);
		}

		public override void ViewDestroy(bool viewFinishing = true)
		{
			// Skia resources are released only when the view is finishing, so the renderer keeps
			// cycling through a non-finishing destroy.
			if (viewFinishing)
				CleanupSkia();

			base.ViewDestroy(viewFinishing);
		}

		private void UpdatePaginationState()
		{
			// The index is zero-based, so one is added: index 0 of 3 items passes 1 and 3 to the
			// format.
			PaginationText = string.Format(Warning_Detail_Pagination_Format, _currentIndex + 1, FeedbackItems.Count);
		}

		private void UpdateHideTipState()
		{
			// Only tip-level items can be hidden. Each hideable tip type maps to one CoachSettings
			// flag, and HideTip is set to that flag's inverse.
			if (CurrentFeedbackItem?.FeedbackLevel != FeedbackLevel.Tip)
			{
				CanHideTip = false;
				HideTip = false;
				return;
			}

			switch (CurrentFeedbackItem?.FeedbackType)
			{
				case FeedbackType.ReqSupportTip:
					CanHideTip = true;
					HideTip = !CoachSettings.ShowTipSupport;
					break;
				case FeedbackType.SmallErrorTip:
					CanHideTip = true;
					HideTip = !CoachSettings.ShowTipSmallError;
					break;
				case FeedbackType.RotationTooFast:
					CanHideTip = true;
					HideTip = !CoachSettings.ShowTipRotate;
					break;
				case FeedbackType.VeryLargeError:
					CanHideTip = true;
					HideTip = !CoachSettings.ShowTipVeryLargeError;
					break;
                case FeedbackType.StartFinishSamePointAutoJoin:
                    CanHideTip = true;
                    HideTip = !CoachSettings.ShowTipIncAccuracy;
                    break;
                case FeedbackType.ChangePathType:
                    CanHideTip = true;
                    HideTip = !CoachSettings.ShowTipChangePathType;
                    break;
                default:
					CanHideTip = false;
					HideTip = false;
					break;
			}
		}

		private void SetHideTipState()
		{
			// This mirrors UpdateHideTipState: the flag is stored as !HideTip. The message is
			// published for any tip-level item, even a type with no mapped setting.
			if (CurrentFeedbackItem?.FeedbackLevel != FeedbackLevel.Tip)
				return;

			switch (CurrentFeedbackItem?.FeedbackType)
			{
				case FeedbackType.ReqSupportTip:
					CoachSettings.ShowTipSupport = !HideTip;
					break;
				case FeedbackType.SmallErrorTip:
					CoachSettings.ShowTipSmallError = !HideTip;
					break;
				case FeedbackType.VeryLargeError:
					CoachSettings.ShowTipVeryLargeError = !HideTip;
					break;
				case FeedbackType.RotationTooFast:
					CoachSettings.ShowTipRotate = !HideTip;
					break;
                case FeedbackType.StartFinishSamePointAutoJoin:
                    CoachSettings.ShowTipIncAccuracy = !HideTip;
                    break;
                case FeedbackType.ChangePathType:
                    CoachSettings.ShowTipChangePathType = !HideTip;
                    break;
                default:
					break;
			}

			_messengerService.Publish(new MeasurementTipSettingsChangedMessage(this));
		}

		private void Draw(SKCanvas canvas, SKImageInfo info)
		{
			if (_skiaRenderer == null)
				return;

			_imageInfo = info;
			_skiaRenderer.ImageInfo = info;

			// This dereference relies on SetSkiaState always creating the scene alongside a
			// non-null renderer.
			_skiaScene.Reset(_imageInfo.Width, _imageInfo.Height);
			_skiaScene.Render(canvas);
		}

		private void SetSkiaState()
		{
			if (CurrentFeedbackItem == null)
				return;

			// The previous renderer is stopped and disposed before a new one replaces it, so its
			// event handler does not fire on a stale item.
			CleanupSkia();

			_skiaTheme = new WarningExampleSkiaTheme();

			// Only these five feedback types have example renderers. For any other type, the
			// renderer stays null and SkiaVisible stays false from CleanupSkia.
			switch (CurrentFeedbackItem.FeedbackType)
			{
				case FeedbackType.SquareUpTip:
					_skiaRenderer = new SquareUpTipExampleRenderer(_skiaTheme);
					break;
				case FeedbackType.ShapeCrossover:
					_skiaRenderer = new CrossOverTipExampleRenderer(_skiaTheme);
					break;
				case FeedbackType.LargeError:
					_skiaRenderer = new LargeErrorTipExampleRenderer(_skiaTheme);
					break;
				case FeedbackType.SmallErrorTip:
					_skiaRenderer = new SmallErrorTipExampleRenderer(_skiaTheme);
					break;
				case FeedbackType.Average:
					_skiaRenderer = new AverageErrorTipExampleRenderer(_skiaTheme);
					break;
				default:
					break;
			}

			if (_skiaRenderer != null)
			{
				_skiaRenderer.OnExampleChanged += OnSkiaExampleChanged;
				_skiaRenderer.StartCycling();

				// The scene's zoom range is bounded by these minimum and maximum scale limits.
				_skiaScene = new SkiaSceneExtended(_skiaRenderer)
				{
					MaxScale = 7500f,
					MinScale = 150f
				};

				SkiaVisible = true;
				Redraw = true;

				// Redraw does not notify on its own, so the view is told explicitly to paint the
				// first frame.
				RaisePropertyChanged(() => Redraw);
			}
		}

		private void OnSkiaExampleChanged(object? sender, EventArgs e)
		{
			// Each time the renderer cycles to another example, this triggers a repaint.
			Redraw = true;
			RaisePropertyChanged(() => Redraw);
		}

		private void CleanupSkia()
		{
			if (_skiaRenderer != null)
			{
				_skiaRenderer.StopCycling();
				_skiaRenderer.OnExampleChanged -= OnSkiaExampleChanged;

				_skiaRenderer.Dispose();
			}

			_skiaScene = null;

			_skiaRenderer = null;

			SkiaVisible = false;
		}

		private void SetThumbsValue(string value)
		{
			// Only strings that bool.TryParse accepts count. Repeating the current value is
			// ignored, so analytics fires only on a change; the first tap always fires because
			// ThumbsUpValue starts null.
			if(bool.TryParse(value, out var result) && ThumbsUpValue != result)
			{ 
				ThumbsUpValue = result;

				AnalyticsService.Track(
					result ? AnalyticsConstants.UserEvents.LikedWarningHelpTipEvent : AnalyticsConstants.UserEvents.DislikedWarningHelpTipEvent,
					(
						key: AnalyticsConstants.Properties.WarningTypeProperty,
						value: CurrentFeedbackItem?.FeedbackType.ToString()
					)
				);
			}
		}
	}
}

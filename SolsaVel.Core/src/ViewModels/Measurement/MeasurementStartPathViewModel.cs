/*
 * Lets the user choose a path type and hands a BravodexPathType back to the caller through
 * CloseWithResult. Initialize seeds the selection from the parameter's CurrentPathType and turns
 * tracing on from HasFlightPoints. SelectCommand stores the choice, which refreshes CanConfirm and
 * the confirm command's enabled state. Confirm records the choice in analytics before closing.
 * Cancel closes with the same value but records nothing, so both paths return the current
 * selection, or Dot2Dot when there is none.
 */
#nullable enable
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tracking;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using static BravaFen.BravodexPath;
using System;
using System.Threading.Tasks;
using static SolsaVel.Core.Strings.Localisation;

namespace SolsaVel.Core.ViewModels.Measurement
{
	/// <summary>
	/// Lets the user pick a path type and always closes with a BravodexPathType, falling back to
	/// Room when nothing is selected.
	/// </summary>
	public class MeasurementStartPathViewModel : BaseViewModelReturn<MeasurementStartPathParameter, BravodexPathType>
	{
		private BravodexPathType? _selectedPathType;
		private IMvxCommand<BravodexPathType>? _selectCommand;
		private IMvxCommand? _confirmCommand;
		private IMvxCommand? _cancelCommand;
		private bool _tracePathEnabled;

		public BravodexPathType? SelectedPathType
		{
			get => _selectedPathType;
			set
			{
				SetProperty(ref _selectedPathType, value);
				// Both notifications are needed so the confirm button enables as soon as a type is
				// picked. The null-conditional covers the case where ConfirmCommand has not been
				// read yet, because it is created lazily.
				RaisePropertyChanged(() => CanConfirm);
				_confirmCommand?.RaiseCanExecuteChanged();
			}
		}

		public bool CanConfirm
		{
			get => SelectedPathType.HasValue;
		}

		public IMvxCommand<BravodexPathType> SelectCommand
		{
			get => _selectCommand ??= new MvxCommand<BravodexPathType>(OnSelection);
		}

		public IMvxCommand ConfirmCommand
		{
			// CanExecute reads CanConfirm, so the command stays disabled while SelectedPathType is
			// null.
			get => _confirmCommand ??= new MvxAsyncCommand(OnConfirm, () => CanConfirm);
		}

		public IMvxCommand CancelCommand
		{
			get => _cancelCommand ??= new MvxAsyncCommand(OnCancel);
		}

		public bool TracePathEnabled
		{
			get => _tracePathEnabled;
			set => SetProperty(ref _tracePathEnabled, value);
		}

		public MeasurementStartPathViewModel(IMvxNavigationService navigationService)
			: base(navigationService)
		{
		}

		public override Task Initialize()
		{
			TracePathEnabled = Parameter?.HasFlightPoints ?? false;
			SelectedPathType = Parameter?.CurrentPathType;
			// Result is preset before any command runs. For example, with no parameter or no
			// CurrentPathType it starts as Dot2Dot.
			Result = SelectedPathType ?? BravodexPathType.Dot2Dot;

			return base.Initialize();
		}

		private void OnSelection(BravodexPathType value)
			=> SelectedPathType = value;

		private async Task OnConfirm()
		{
			AnalyticsService.Track(AnalyticsConstants.UserEvents.SelectedMeasurmentTypeEvent, (AnalyticsConstants.Properties.MeasurementTypeProperty, SelectedPathType?.ToString()));

			await CloseWithResult(SelectedPathType ?? BravodexPathType.Dot2Dot);
		}

		/// <summary>
		/// Cancel returns the same value Confirm would, not a separate "cancelled" value, and it
		/// skips the analytics event.
		/// </summary>
		private Task OnCancel()
			=> CloseWithResult(SelectedPathType ?? BravodexPathType.Dot2Dot);
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SkiaSharp;

using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.Utilities;

namespace SolsaVel.Core.ViewModels.Measurement
{
	/// <summary>
	/// Bundle of the required data for performing an export operation
	/// </summary>
	public class ExportParameters
	{
		/// <summary>
		/// The name of the measurement to save against
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The calibrated measurement
		/// </summary>
		public MeasurementResult Measurement { get; set; }

		/// <summary>
		/// A folder that all files part of this export should store in
		/// </summary>
		public string FolderName { get; set; }

		/// <summary>
		/// The matrix of the canvas
		/// </summary>
		public SKMatrix CanvasMatrix { get; set; }

		/// <summary>
		/// The center of the canvas
		/// </summary>
		public SKPoint CanvasCenter { get; set; }

		/// <summary>
		/// The rotation on the canvas
		/// </summary>
		public float CanvasRotation { get; set; }

		/// <summary>
		/// The scale of the canvas
		/// </summary>
		public float CanvasScale { get; set; }

		/// <summary>
		/// The width of the canvas
		/// </summary>
		public int CanvasWidth { get; set; }

		/// <summary>
		/// The height of the canvas
		/// </summary>
		public int CanvasHeight { get; set; }

		/// <summary>
		/// The canvas drawing information
		/// </summary>
		public SkiaDrawingEventArgs CanvasDrawing { get; set; }

		/// <summary>
		/// The background image information from the canvas
		/// </summary>
		public SimplifedBackgroundInformation BackgroundInformation { get; set; }

		/// <summary>
		/// The view information from the canvas
		/// </summary>
		public ViewInformation ViewInformation { get; set; }
	}

	public class ExportFormatResult
	{
		public ExportFormat Format { get; }

		public ExportFormatResult(ExportFormat exportFormat)
		{
			this.Format = exportFormat;
		}
	}

	/// <summary>
	/// Offers the export formats that fit the first measurement's mode and returns the one chosen.
	/// </summary>
	public class ExportTypesViewModel : BaseViewModel<List<ExportParameters>, ExportFormatResult>
	{
		private readonly IExportService _exportService;
		private readonly IAccountService _accountService;
		private readonly IToastService _toastService;
		private readonly IBrowserService _browserService;

		// Export flags
		private ExportFormat _exportFlags = ExportFormat.None;

		private bool _loading = true;

		private CancellationTokenSource _cancellationTokenSource;

		public new bool Loading
		{
			get { return _loading; }
			set { SetProperty(ref _loading, value); }
		}

		/// <summary>
		/// Flags representing what options are available to the user
		/// </summary>
		public ExportFormat ExportFlags
		{
			get { return _exportFlags; }
			set { this.SetProperty(ref _exportFlags, value); }
		}

		/// <summary>
		/// The command to export
		/// </summary>
		private IMvxAsyncCommand<ExportFormat> _exportCommand;
		public IMvxAsyncCommand<ExportFormat> ExportCommand
		{
			get
			{
				// A format can run only if all of its bits are set in ExportFlags; a combined
				// value needs every part enabled.
				this._exportCommand = this._exportCommand ?? new MvxAsyncCommand<ExportFormat>(OnExportFormat, format => (this.ExportFlags & format) == format);
				return this._exportCommand;
			}
		}

		private IMvxAsyncCommand _learnMoreCommand;
		public IMvxAsyncCommand LearnMoreCommand
		{
			get
			{
				_learnMoreCommand = _learnMoreCommand ?? new MvxAsyncCommand(() => _browserService.OpenBrowser(BrowserService.ExportNoSubscriptionHelpUrl));
				return _learnMoreCommand;
			}
		}

		private IMvxAsyncCommand _helpCommand;
		public IMvxAsyncCommand HelpCommand
		{
			get
			{
				_helpCommand = _helpCommand ?? new MvxAsyncCommand(() => _browserService.OpenBrowser(BrowserService.ExportWithSubscriptionHelpUrl));
				return _helpCommand;
			}
		}


		/// <summary>
		/// After process death the parameters are not restored, so this screen closes instead of
		/// showing.
		/// </summary>
		protected override bool CloseOnRestoreFromProcessDeath => true;

		public ExportTypesViewModel(IExportService exportService, IToastService toastService, IBrowserService browserService,
			IAccountService accountService, IMvxNavigationService navigationService) : base(navigationService)
		{
			_exportService = exportService;
			_toastService = toastService;
			_browserService = browserService;
			_accountService = accountService;
		}

		public override async Task Initialize()
		{
			await base.Initialize();
			this.ShowExportOptions();
			Loading = false;
		}

		/// <summary>
		/// Set when building options fails during Initialize; the close is deferred to ViewCreated
		/// because the view must exist before it can be closed.
		/// </summary>
		bool shouldClose = false;
		public override void ViewCreated()
		{
			base.ViewCreated();
			if (shouldClose)
			{
				CloseWithResult(null);
			}
		}

		public override void ViewDestroy(bool viewFinishing = true)
		{
			if (viewFinishing)
			{
				_cancellationTokenSource?.Cancel();
				_cancellationTokenSource?.Dispose();
				_cancellationTokenSource = null;
			}
			base.ViewDestroy(viewFinishing);
		}

		/// <summary>
		/// Shows the export options
		/// </summary>
		private void ShowExportOptions()
		{
			try
			{
				var exportFlags = ExportFormat.None;

				// PNG, PDF and MFile are offered for every measurement.
				exportFlags |= ExportFormat.PNG;
				exportFlags |= ExportFormat.PDF;
				exportFlags |= ExportFormat.MFile;

				// MZIP is added only when more than one measurement is being exported.
				if (this.Parameter.Count() > 1)
				{
					exportFlags |= ExportFormat.MZIP;
				}

				// Only the first measurement's mode picks the DXF, CSV and SVG formats; an empty
				// list or null measurement throws and leads to shouldClose.
				var result = this.Parameter?.First().Measurement;
				if (result.Mode == MeasurementMode.Draw3D || result.Mode == MeasurementMode.Trace || result.Mode == MeasurementMode.MultiPath)
				{
					exportFlags |= ExportFormat.DXF;
				}

				if (result.Mode == MeasurementMode.Circle || result.Mode == MeasurementMode.Arc)
				{
					exportFlags |= ExportFormat.DXF_2D_Arc;
				}

				// Draw3D, Trace and MultiPath get both DXF and DXF_2D; Draw2D gets only DXF_2D,
				// and Circle and Arc get only DXF_2D_Arc.
				if (result.Mode == MeasurementMode.Draw2D || result.Mode == MeasurementMode.Draw3D || result.Mode == MeasurementMode.Trace || result.Mode == MeasurementMode.MultiPath)
				{
					exportFlags |= ExportFormat.DXF_2D;
					exportFlags |= ExportFormat.CSV;
					// Measurement CSV
					exportFlags |= ExportFormat.CSV_ENHANCED;
					exportFlags |= ExportFormat.SVG;
				}
				ExportFlags = exportFlags;
			}
			catch (Exception e)
			{
				Logging.Logger.Singleton.LogException(e);
				shouldClose = true;
			}
		}

		private async Task OnExportFormat(ExportFormat format)
		{
			AnalyticsService.Track(AnalyticsConstants.UserEvents.ExportedFileEvent, (AnalyticsConstants.Properties.FileFormatProperty, format.ToString()));
			await this.CloseWithResult(new ExportFormatResult(format));
		}
	}
}

/*
 * Shows the export subscription dialog. Initialize sets a title and a body that names the current
 * module, or says that none is connected, and then clears Loading. The subscribe and free-trial
 * commands call the account service, keep the dialog busy for at least half a second and show the
 * outcome in Body. A free trial that makes export available closes the dialog with a true result.
 * Loading also acts as a busy flag that stops the two requests from overlapping.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using MvvmCross.Commands;
using MvvmCross.Navigation;

using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Api;
using SolsaVel.Core.Strings;

namespace SolsaVel.Core.ViewModels.Measurement
{

	/// <summary>
	/// Result returned on close; it is true only when a free trial has just granted export.
	/// </summary>
	public class ExportSubscriptionResult
	{
		public bool Result { get; set; }

		public ExportSubscriptionResult(bool result)
		{
			this.Result = result;
		}
	}

	public class ExportSubscriptionViewModel : BaseViewModelResult<ExportSubscriptionResult>
	{
		private readonly IExportService _exportService;
		private readonly IAccountService _accountService;
		private readonly IBrowserService _browserService;

		private CancellationTokenSource _cancellationTokenSource;

		private string _title;
		private string _body;
		private bool _freeTrialEnabled;
		private bool _loading = true;

		/// <summary>
		/// Hides the base Loading. It starts true, so both request commands return at once until
		/// Initialize clears it.
		/// </summary>
		public new bool Loading
		{
			get => _loading;
			set => SetProperty(ref _loading, value);
		}

		public string Title
		{
			get => _title;
			set => SetProperty(ref _title, value);
		}

		public string Body
		{
			get => _body;
			set => SetProperty(ref _body, value);
		}

		public bool FreeTrialEnabled
		{
			get => _freeTrialEnabled;
			set => SetProperty(ref _freeTrialEnabled, value);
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

		private IMvxAsyncCommand _subscribeCommand;
		public IMvxAsyncCommand SubscribeCommand
		{
			get
			{
				_subscribeCommand = _subscribeCommand ?? new MvxAsyncCommand(RequestSubscription);
				return _subscribeCommand;
			}
		}

		private IMvxAsyncCommand _freeTrialCommand;
		public IMvxAsyncCommand FreeTrialCommand
		{
			get
			{
				_freeTrialCommand = _freeTrialCommand ?? new MvxAsyncCommand(RequestFreeTrial);
				return _freeTrialCommand;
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

		public ExportSubscriptionViewModel(IExportService exportService, IAccountService accountService, IBrowserService browserService, IMvxNavigationService navigationService) : base(navigationService)
		{
			_exportService = exportService;
			_accountService = accountService;
			_browserService = browserService;
		}

		public override async Task Initialize()
		{
			//Note, doing it this way we wont update to reflect app resume or accuring new modules while viewmodel is still open.
			Title = Localisation.Export_Measurement_Dialog_Select_Title;

			var module = _accountService.CurrentModule();

			if (module is null)
			{
				Body = Localisation.Export_Measurement_Dialog_No_Module_Body;
			}
			else
			{
				Body = string.Format(Localisation.Export_Measurement_Dialog_Incompatible_Module_Body, module.Name);
			}
			await base.Initialize();
			Loading = false;
		}

		private async Task RequestSubscription()
		{
			// Also blocks a second tap while a request runs, since Loading stays true until the
			// reply is shown.
			if (Loading)
			{
				return;
			}

			Loading = true;
			_cancellationTokenSource = new CancellationTokenSource();
			// Awaiting both tasks keeps the busy state up for at least 500 ms, so a quick reply
			// does not just flash past.
			Task deleyTask = Task.Delay(500);
			Task<bool> checkTask = _accountService.RequestSubscription("Bravodex Plus", _cancellationTokenSource.Token);
			await Task.WhenAll(deleyTask, checkTask);

			// checkTask has already completed here; awaiting it again only reads its result or
			// rethrows its failure.
			var result = await checkTask;

			var supportEmail = "support@measuring-device.example";
			// Both the success and failure templates take the support address as their format
			// argument.
			string message = result ? Localisation.SubscribeEmail : Localisation.SubscribeEmailFail;
			message = string.Format(message, supportEmail);

			Body = message;
			Loading = false;
			_cancellationTokenSource?.Dispose();
			_cancellationTokenSource = null;
		}

		private async Task RequestFreeTrial()
		{
			if (Loading)
			{
				return;
			}

			Loading = true;
			_cancellationTokenSource = new CancellationTokenSource();
			Task deleyTask = Task.Delay(500);
			Task<FreeTrialStatus> checkTask = _accountService.RequestFreeTrial(_exportService.ModuleExportFeature, _cancellationTokenSource.Token);

			await Task.WhenAll(deleyTask, checkTask);

			var result = await checkTask;

			switch (result)
			{
				case FreeTrialStatus.Success:
					// Export access is checked again after the trial succeeds, and only a Granted
					// state closes the dialog with a true result.
					var exportState = _exportService.CanExport(_cancellationTokenSource.Token);
					if (await exportState == ExportSubscriptionState.Granted)
					{
						await this.CloseWithResult(new ExportSubscriptionResult(true));
						this.Loading = false;
						break;
					}
					else
					{
						Logging.Logger.Singleton.Error(nameof(ExportService), "Requested Free trial but no free trial added to features after a sync");
						// If access is not granted, the missing trial feature is logged and the
						// dialog closes through CloseCommand without a result.
						await this.CloseCommand?.ExecuteAsync();
					}
					break;
				case FreeTrialStatus.UnableToDetermineUser:
				// Both failure statuses show the same message and hide the free-trial option by
				// clearing FreeTrialEnabled.
				case FreeTrialStatus.Failed:
					var supportEmail = "support@measuring-device.example";
					string message = string.Format(Strings.Localisation.FreeTrialFailed, supportEmail);

					Body = message;
					FreeTrialEnabled = false;
					Loading = false;
					break;
			}
			// The source is disposed on every listed path, including after the dialog has closed.
			_cancellationTokenSource?.Dispose();
			_cancellationTokenSource = null;
		}
	}
}

using System.Threading.Tasks;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.Settings;

public class AppInfoViewModel : BaseViewModel
{
	private readonly IAppVersionService _appVersionService;
	private readonly IBrowserService _browserService;
	private readonly IAppStoreService _appStoreService;
	private readonly IDeviceInfoService _deviceInfoService;

	private IMvxAsyncCommand _showHelpTipsCommand;
	private IMvxAsyncCommand _showPrivacyPolicyCommand;
	private IMvxAsyncCommand _showWhatsNewCommand;
	private IMvxAsyncCommand _showSoftwareLicensesCommand;
	private IMvxAsyncCommand _showReviewCommand;

	/// <summary>
	/// Commands are built on first access and cached, so repeated bindings get the same instance.
	/// </summary>
	public IMvxAsyncCommand ShowHelpTipsCommand =>
		_showHelpTipsCommand ?? (_showHelpTipsCommand = new MvxAsyncCommand(OnShowHelpTips));

	public IMvxAsyncCommand ShowPrivacyPolicyCommand =>
		_showPrivacyPolicyCommand ?? (_showPrivacyPolicyCommand = new MvxAsyncCommand(OnShowPrivacyPolicy));

	public IMvxAsyncCommand ShowWhatsNewCommand =>
		_showWhatsNewCommand ?? (_showWhatsNewCommand = new MvxAsyncCommand(OnShowWhatsNew));

	public IMvxAsyncCommand ShowSoftwareLicensesCommand => _showSoftwareLicensesCommand ??
	                                               (_showSoftwareLicensesCommand = new MvxAsyncCommand(OnShowSoftwareLicenses));

	public IMvxAsyncCommand ShowReviewCommand => _showReviewCommand ??
	                                               (_showReviewCommand = new MvxAsyncCommand(OnShowReview));

	private string _versionText;

	public string VersionText
	{
		get => _versionText;
		set => SetProperty(ref _versionText, value);
	}

	private string _copyrightText;

	public string CopyrightText
	{
		get => _copyrightText;
		set => SetProperty(ref _copyrightText, value);
	}

	private string _patentText;

	public string PatentText
	{
		get => _patentText;
		set => SetProperty(ref _patentText, value);
	}

	public AppInfoViewModel(
	IAppVersionService appVersionService,
	IBrowserService browserService,
	IAppStoreService appStoreService,
	IDeviceInfoService deviceInfoService,
	IMvxNavigationService navigationService)
	: base(navigationService)
	{
		_appVersionService = appVersionService;
		_browserService = browserService;
		_appStoreService = appStoreService;
		_deviceInfoService = deviceInfoService;
	}

	public override Task Initialize()
	{
		// The version string is inserted into a localized format string. The other two texts are
		// copied from localized resources; the interpolation turns a null resource into an empty
		// string.
		VersionText = string.Format(Localisation.Settings_Version_Format, _appVersionService.GetVersionString());
		CopyrightText = $"{Localisation.About_Copyright1}";
		PatentText = $"{Localisation.About_Copyright2}";

		return base.Initialize();
	}

	/// <summary>
	/// Tracked every time the view appears, not only on first initialization.
	/// </summary>
	public override void ViewAppeared()
	{
		AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedAboutMenuEvent);

		base.ViewAppeared();
	}

	/// <summary>
	/// Each link command passes a fixed URL from BrowserService to the browser service and returns
	/// its task, so the async command runs until that call finishes.
	/// </summary>
	private Task OnShowHelpTips() => _browserService.OpenBrowser(BrowserService.GeneralHelpUrl);

	private Task OnShowPrivacyPolicy() => _browserService.OpenBrowser(BrowserService.PrivacyPolicyUrl);

	private Task OnShowWhatsNew() => _browserService.OpenBrowser(BrowserService.WhatsNewUrl);

	private Task OnShowSoftwareLicenses() => NavigationService.Navigate<SoftwareLicensesViewModel>();

	private Task OnShowReview()
	{
		return _appStoreService.GoToStoreReviewPage();
	}
}

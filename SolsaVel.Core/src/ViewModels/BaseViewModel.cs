/*
 * Base classes for MvvmCross view models that add lifecycle logging, screen tracking, lazily
 * resolved services and two messenger subscriptions. The reauthentication subscription is opened
 * when the view appears and disposed when it disappears, so only screens that have appeared and
 * not yet disappeared react to a ReauthenticateMessage. The result subscription follows
 * DoesListenForReturnResults, which is written to and read back from the state bundle, and passes
 * each ViewModelResultMessage to OnResultReturned. The parameter subclass stores its parameter as
 * JSON in the bundle, or closes itself after a restore when CloseOnRestoreFromProcessDeath is set.
 * The return subclasses publish Result as a ViewModelResultMessage on close or view destruction,
 * guarded by HasReturned.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Tracking;
using Newtonsoft.Json;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using MvvmCross;
using MvvmCross.Plugin.Visibility;
using System.IO;
using SolsaVel.Core.Mvvm;

namespace SolsaVel.Core.ViewModels
{
    public abstract class BaseViewModel : MvxViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        private IAnalyticsService _analyticsService;
        /// <summary>
        /// Each service property resolves from the IoC container on first read and caches the
        /// instance in its backing field, so the container must be set up before any of them is
        /// used.
        /// </summary>
        protected IAnalyticsService AnalyticsService => _analyticsService ??= Mvx.IoCProvider.Resolve<IAnalyticsService>();
        
        private IThemeService _themeService;
        protected IThemeService DarkModeService => _themeService ??= Mvx.IoCProvider.Resolve<IThemeService>();

        private IDialogService _dialogService;
        protected IDialogService DialogService => _dialogService ??= Mvx.IoCProvider.Resolve<IDialogService>();

        private IMvxMessenger _messengerService;
        protected IMvxMessenger MessengerService => _messengerService ??= Mvx.IoCProvider.Resolve<IMvxMessenger>();
        
        private IDeviceInfoService _deviceInfoService;
        protected IDeviceInfoService DeviceInfoService => _deviceInfoService ??= Mvx.IoCProvider.Resolve<IDeviceInfoService>();

        private IMainThreadService _mainThread;
        protected IMainThreadService MainThread => _mainThread ??= Mvx.IoCProvider.Resolve<IMainThreadService>();

        private ILoginController _loginController;
        public ILoginController LoginController => _loginController ??= Mvx.IoCProvider.Resolve<ILoginController>();
        
        /// <summary>
        /// Each token is non-null only while its subscription is active. The ??= in the Start
        /// methods relies on this to avoid a second subscription, and the Stop methods dispose the
        /// token and null it again.
        /// </summary>
        private MvxSubscriptionToken _returnResultsToken;
        private MvxSubscriptionToken _reauthToken;

        private MvxAsyncCommand _backCommand;
        private MvxAsyncCommand _closeCommand;

        private bool _isClosing;
        protected IMvxNavigationService NavigationService { get => _navigationService; }
        protected bool ViewHasAppeared { get; set; }
        protected virtual string ScreenName => GetType().Name;
        protected virtual bool CustomScreenNameTracking => false;
        /// <summary>
        /// The setter is private, so the value changes only through
        /// Start/StopListeningForReturnResults and ReloadFromBundle; subclasses can still override
        /// the getter to supply a different starting value.
        /// </summary>
        protected virtual bool DoesListenForReturnResults { get; private set; } = false;
        
        private bool _checkTutorial = false;
        public virtual MvxAsyncCommand BackCommand => _backCommand ??= new MvxAsyncCommand(Close);
        public virtual MvxAsyncCommand CloseCommand => _closeCommand ??= new MvxAsyncCommand(Close);
        /// <summary>
        /// Close sets this before navigating and returns early while it is true, so repeated Back
        /// or Close taps start only one close.
        /// </summary>
        public bool IsClosing { get => _isClosing; set => SetProperty(ref _isClosing, value); }
        
        public bool CheckTutorial
        {
            get => _checkTutorial;
            set
            {
                _checkTutorial = value;
                RaisePropertyChanged(() => CheckTutorial);
            }
        }

        protected BaseViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
            _returnResultsToken = null; _reauthToken = null;
            _isClosing = false;
            _checkTutorial = false;
        }
        
        /// <summary>
        /// The finalizer logs when the garbage collector reclaims the instance, which shows whether
        /// closed view models are being released.
        /// </summary>
        ~BaseViewModel()
        {
            Logger.Singleton.Info(GetType().Name, "Deconstructor called.");
        }
        
        /// <summary>
        /// When CustomScreenNameTracking is true the screen is not tracked here and the subclass is
        /// expected to call TrackScreen itself.
        /// </summary>
        public override Task Initialize()
        {
            Logger.Singleton.Info(GetType().Name, "ViewModel Initialized");
            if (!CustomScreenNameTracking) AnalyticsService.TrackScreen(ScreenName);
            if(DoesListenForReturnResults) StartListeningForReturnResults();
            return base.Initialize();
        }
        
        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            base.SaveStateToBundle(bundle);
            // Bundle data holds strings, so the flag is stored as "True" or "False" for
            // ReloadFromBundle to parse.
            bundle.Data["DoesListenForReturnResults"] = DoesListenForReturnResults ? bool.TrueString : bool.FalseString;
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);
            var drlr = string.Empty;
            // The null-conditional chain skips the lookup when state or Data is null, and a
            // missing key leaves drlr null. Both cases fail the IsNullOrEmpty check. For example
            // "True" sets the flag, while an unparsable value such as "yes" leaves the current
            // value.
            state?.Data?.TryGetValue("DoesListenForReturnResults", out drlr);
            if (!string.IsNullOrEmpty(drlr) && bool.TryParse(drlr, out var drlrBool))
            {
                DoesListenForReturnResults = drlrBool;
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            Logger.Singleton.Info(GetType().Name, "View Appearing");
        }
        
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            ViewHasAppeared = true;
            // Subscribing here and disposing in ViewDisappearing limits reauth handling to the
            // screen that is currently showing.
            StartListeningForReauth();
            Logger.Singleton.Info(GetType().Name, "View Appeared");
        }
        
        public override void ViewCreated()
        {
            base.ViewCreated();
            // Subscribing again here covers a view created after Initialize, for example after the
            // state was restored from a bundle; the ??= makes a repeat call harmless.
            if(DoesListenForReturnResults) StartListeningForReturnResults();
            Logger.Singleton.Info(GetType().Name, "View Created");
        }

        private void StartListeningForReauth()
        {
            // Screens in the startup, login and reauth flow never subscribe, so they don't react
            // to a ReauthenticateMessage themselves.
            if (this is ViewModels.Account.ReauthViewModel || this is AppStartup.WelcomeViewModel || this is ViewModels.Account.LoginViewModel || this is AppStartup.AppStartupContainerViewModel || this is AppStartup.AppStartupViewModel) return;
            _reauthToken ??= MessengerService.Subscribe<ReauthenticateMessage>(HandleReauthMessage);
        }

        /// <summary>
        /// The method is async void because it is a messenger callback, so exceptions from login or
        /// navigation are not caught here. Saved credentials are tried first. Only if that fails is
        /// the top modal closed and ReauthViewModel opened.
        /// </summary>
        private async void HandleReauthMessage(ReauthenticateMessage message)
        {
            Logger.Singleton.Info(GetType().Name, "Handling Reauth Message - trying autologin");
            var success = await LoginController.TryLoginWithSavedCredentials();
            if (success == false)
            {
                Logger.Singleton.Info(GetType().Name, "Navigating to reauth");
                await NavigationService.ChangePresentation(new Mvvm.CloseTopModalPresentationHint(true));
                await NavigationService.Navigate<ViewModels.Account.ReauthViewModel>();
            }
        }
        
        private void StopListeningForReauth()
        {
            _reauthToken?.Dispose();
            _reauthToken = null;
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            // Dropping the subscription here stops screens left in the back stack from each
            // handling the same reauth message.
            StopListeningForReauth();
            Logger.Singleton.Info(GetType().Name, "View Disappearing");
        }
        
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            Logger.Singleton.Info(GetType().Name, "View Disappeared");
        }
        
        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            Logger.Singleton.Info(GetType().Name, $"View Destroyed ({viewFinishing})");
            // The result subscription is dropped only when the view is finishing. When the view is
            // destroyed for recreation, the subscription and flag are kept so the recreated view
            // can keep listening.
            if (viewFinishing)
            {
                StopListeningForReturnResults();
            }
        }
    
        private async void HandleViewModelResultMessage(ViewModelResultMessage message)
        {
            // Messages already marked as handled are ignored, so a result consumed by one listener
            // doesn't reach the others.
            if(message == null || message.IsHandled) return;
            await OnResultReturned(message);
        }

        /// <summary>
        /// Subclasses override this to receive results. While subscribed, every unhandled
        /// ViewModelResultMessage published arrives here, whatever its sender, so overrides must
        /// check which view model sent it.
        /// </summary>
        protected virtual Task OnResultReturned(ViewModelResultMessage message)
        {
            return Task.CompletedTask;
        }
        
        protected void StopListeningForReturnResults()
        {
            // Clearing the flag here also means SaveStateToBundle writes "False", so a restored
            // instance does not resubscribe.
            DoesListenForReturnResults = false;
            _returnResultsToken?.Dispose();
            _returnResultsToken = null;
        }

        protected void StartListeningForReturnResults()
        {
            DoesListenForReturnResults = true;
            _returnResultsToken ??= MessengerService.Subscribe<ViewModelResultMessage>(HandleViewModelResultMessage);
        }
        
        protected virtual async Task Close()
        {
            if (IsClosing) return;
            Logger.Singleton.Info(GetType().Name, "ViewModel Closing");
            IsClosing = true;
            await _navigationService.Close(this);
        }
        
        /// <summary>
        /// Brings the subscription back in line with the flag after an appearance change: it is
        /// reopened if the flag is set and disposed otherwise.
        /// </summary>
        public virtual void ViewAppearanceChanged()
        {
            Logger.Singleton.Info(GetType().Name, "View AppearanceChanged");
            if(DoesListenForReturnResults) StartListeningForReturnResults();
            else StopListeningForReturnResults();
        }
    }

    /// <summary>
    /// Adds a typed navigation parameter that Prepare sets, and either saves that parameter in the
    /// state bundle or marks the screen to close after a restore.
    /// </summary>
    public abstract class BaseViewModel<TParameter> : BaseViewModel, IMvxViewModel<TParameter>
    {
        private TParameter _parameter;

        protected BaseViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            
        }
        
        public TParameter Parameter { get => _parameter; set => SetProperty(ref _parameter, value); }
        
        /// <summary>
        /// When true, the parameter is not saved. A "close" marker is written instead, and a
        /// restored instance closes itself once its view appears.
        /// </summary>
        protected virtual bool CloseOnRestoreFromProcessDeath => false;
        private bool CloseOnLoad { get; set; }
        
        public virtual void Prepare(TParameter parameter)
        {
            Logger.Singleton.Info(GetType().Name, $"Preparing with {parameter}");
            Parameter = parameter;
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);
            if (CloseOnRestoreFromProcessDeath)
            {
                var close = string.Empty;
                state?.Data?.TryGetValue("close", out close);
                if (!string.IsNullOrEmpty(close) && bool.TryParse(close, out var boolClose) && boolClose == true)
                {
                    CloseOnLoad = true;
                }
            }
            else
            {
                var param = string.Empty;
                state?.Data?.TryGetValue(nameof(Parameter), out param);
                // The value is the JSON written by SaveStateToBundle, so TParameter must
                // round-trip through Newtonsoft. For example, a string parameter abc is stored as
                // "abc" with quotes and read back as abc.
                if(!string.IsNullOrEmpty(param)) Parameter = JsonConvert.DeserializeObject<TParameter>(param);
            }
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            base.SaveStateToBundle(bundle);
            if (CloseOnRestoreFromProcessDeath)
            {
                bundle.Data["close"] = bool.TrueString;
            }
            else
            {
                bundle.Data[nameof(Parameter)] = JsonConvert.SerializeObject(Parameter);
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // The close runs on a thread-pool task that is not awaited, so ViewAppeared returns at
            // once. The ?? only matters if an override of CloseCommand returns null.
            if(CloseOnLoad) Task.Run(async () => await (CloseCommand?.ExecuteAsync() ?? Task.CompletedTask));
        }
    }
    
    /// <summary>
    /// Publishes a Result back to listening view models through the messenger when this view model
    /// closes.
    /// </summary>
    public abstract class BaseViewModelReturn<TResult> : BaseViewModel, IBravodexReturnViewModel<TResult>
    {
        private TResult _result = default;
        public TResult Result { get => _result; set => _result = value; }
        public bool HasReturned { get; private set; } = false;
        /// <summary>
        /// On Android this is true, so Close does not publish. The publish then comes from
        /// ViewDestroy once the view is finishing. On other platforms it happens right after the
        /// navigation close completes.
        /// </summary>
        public virtual bool WaitToFullyClose => DeviceInfoService?.IsAndroid() ?? false;

        public BaseViewModelReturn(IMvxNavigationService navigationService) : base(navigationService)
        {
            
        }
        public override void ViewDestroy(bool viewFinishing = true)
        {
            // This catches closes that bypass Close, such as a system back press. The current
            // Result is published, which is default(TResult) if none was set.
            if (viewFinishing && !HasReturned)
            {
                Logger.Singleton.Info(GetType().Name, "Return Action Being Fired in ViewDestory");
                DoReturn(false);
            }
            base.ViewDestroy(viewFinishing);
        }
        
        protected override async Task Close()
        {
            Logger.Singleton.Info(GetType().Name, $"Closing");
            IsClosing = true;
            await NavigationService.Close(this);
            if (WaitToFullyClose == false) DoReturn();
        }

        protected Task CloseWithResult(TResult result)
        {
            Logger.Singleton.Info(GetType().Name, "Closing with Result " + (result?.ToString() ?? "null"));
            Result = result;
            return Close();
        }

        protected void DoReturn(bool allowMultiReturn = false)
        {
            // With the default allowMultiReturn of false, a second call after HasReturned is set
            // does nothing, so Close and ViewDestroy together publish only once.
            if (allowMultiReturn == false && HasReturned) return;
            HasReturned = true;
            Logger.Singleton.Info(GetType().Name, "Calling Return Action with " + (Result?.ToString() ?? "null"));
            MessengerService?.Publish(ViewModelResultMessage.Create(this, Result));
        }
    }
    
    public abstract class BaseViewModelReturn<TParameter, TResult> : BaseViewModel<TParameter>, IBravodexReturnViewModel<TResult>
    {
        private TResult _result = default;
        public TResult Result { get => _result; set => _result = value; }
        public bool HasReturned { get; private set; } = false;
        public virtual bool WaitToFullyClose => DeviceInfoService?.IsAndroid() ?? false;

        public BaseViewModelReturn(IMvxNavigationService navigationService) : base(navigationService)
        {
            
        }
        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing && !HasReturned)
            {
                Logger.Singleton.Info(GetType().Name, "Return Action Being Fired in ViewDestory");
                DoReturn(false);
            }
            base.ViewDestroy(viewFinishing);
        }

        protected override async Task Close()
        {
            Logger.Singleton.Info(GetType().Name, $"Closing");
            IsClosing = true;
            await NavigationService.Close(this);
            if (WaitToFullyClose == false) DoReturn();
        }
        
        protected Task CloseWithResult(TResult result)
        {
            Logger.Singleton.Info(GetType().Name, "Closing with Result " + (result?.ToString() ?? "null"));
            Result = result;
            return Close();
        }

        /// <summary>
        /// When hidden is true a HiddenPopToRootPresentationHint is used, otherwise MvvmCross's
        /// MvxPopPresentationHint. Both are given the target type and true.
        /// </summary>
        protected async Task PopTo(Type popToType, bool hidden = true)
        {
            MvxPresentationHint hint = hidden ? new Mvvm.HiddenPopToRootPresentationHint(popToType, true) : new MvvmCross.Presenters.Hints.MvxPopPresentationHint(popToType, true);
            await NavigationService.ChangePresentation(hint);
        }

        /// <summary>
        /// The result is published before popping, so HasReturned is already set when the pop
        /// destroys this view, and ViewDestroy then skips a second publish.
        /// </summary>
        protected async Task PopToWithResult(Type popToType, TResult result, bool hidden = true)
        {
            Result = result;
            DoReturn(false);
            await PopTo(popToType, hidden);
        }

        protected void DoReturn(bool allowMultiReturn = false)
        {
            if (allowMultiReturn == false && HasReturned) return;
            HasReturned = true;
            Logger.Singleton.Info(GetType().Name, "Calling Return Action with " + (Result?.ToString() ?? "null"));
            // This version also sends Parameter, so listeners can match the result to the request
            // that opened the screen.
            MessengerService?.Publish(ViewModelResultMessage.Create(this, Parameter, Result));
        }
    }
}

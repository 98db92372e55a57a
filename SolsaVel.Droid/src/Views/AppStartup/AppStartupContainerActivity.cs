/*
 * Acts as the app's single entry activity: it hosts the startup fragment container and receives
 * launches from the home screen, opened files and two custom request actions from other apps.
 * OnCreate (only when there is no saved bundle) and OnNewIntent pass each intent to HandleIntent,
 * which picks a path: a transfer archive, a single file import, a device list request, a
 * measurement request, or a plain launch that shows AppStartupViewModel. File imports copy the
 * content into the cache and pass the bytes or the unzipped files to the transfer service,
 * sometimes after a restore prompt. The activity also counts open modals to fade a dimming overlay
 * in and out. It also watches layout changes to report when the soft keyboard opens or closes
 * through KeyboardVisibilityChanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using SolsaVel.Core;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.AppStartup;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Settings;
using Newtonsoft.Json.Linq;
using Plugin.CurrentActivity;

using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Application = Android.App.Application;
using Android.Animation;
using MvvmCross.IoC;
using MvvmCross.Base;
using SolsaVel.Droid.Converters;

namespace SolsaVel.Droid.Views.AppStartup
{
    // Single-task launch mode means a later launch reaches the running instance through
    // OnNewIntent instead of creating a new one. The filters accept view intents for three custom
    // MIME types, for the two file extensions by octet-stream, force-download or any type, and two
    // custom actions. Each path pattern variant spells out one more dot before the extension, so
    // file names containing extra dots still match.
    [Activity(
            Theme = "@style/AppTheme.Splash",
            LaunchMode = LaunchMode.SingleTask,
            Exported = true, // Needed for security with DevList and Measure Intent Filter actions
            ScreenOrientation = ScreenOrientation.Portrait,
            WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden
    )]
    [IntentFilter(
        new[] { Intent.ActionView },
        DataMimeType = "bravodex/transfer",
        Categories = new[] { Intent.CategoryDefault }
    )]
    [IntentFilter(
        new[] { Intent.ActionView },
        DataMimeType = "bravodex/file",
        Categories = new[] { Intent.CategoryDefault }
    )]
    [IntentFilter(
        new[] { Intent.ActionView },
        DataMimeType = "bravodex/zip",
        Categories = new[] { Intent.CategoryDefault }
    )]
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataMimeType = "application/octet-stream",
        DataHost = "*",
        DataPathPatterns = new[] { ".*\\.mfile", ".*\\..*\\.mfile", ".*\\..*\\..*\\.mfile", ".*\\..*\\..*\\..*\\.mfile" }
    )]
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataMimeType = "application/octet-stream",
        DataHost = "*",
        DataPathPatterns = new[] { ".*\\.mzip", ".*\\..*\\.mzip", ".*\\..*\\..*\\.mzip", ".*\\..*\\..*\\..*\\.mzip" }
    )]
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataMimeType = "application/force-download",
        DataHost = "*",
        DataPathPatterns = new[] { ".*\\.mfile", ".*\\..*\\.mfile", ".*\\..*\\..*\\.mfile", ".*\\..*\\..*\\..*\\.mfile" }
    )]
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataMimeType = "application/force-download",
        DataHost = "*",
        DataPathPatterns = new[] { ".*\\.mzip", ".*\\..*\\.mzip", ".*\\..*\\..*\\.mzip", ".*\\..*\\..*\\..*\\.mzip" }
    )]
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataHost = "*",
        DataPathPatterns = new[] { ".*\\.mzip", ".*\\..*\\.mzip", ".*\\..*\\..*\\.mzip", ".*\\..*\\..*\\..*\\.mzip" }
    )]
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataHost = "*",
        DataPathPatterns = new[] { ".*\\.mfile", ".*\\..*\\.mfile", ".*\\..*\\..*\\.mfile", ".*\\..*\\..*\\..*\\.mfile" }
    )]
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataHost = "*",
        DataPathPatterns = new[] { ".*\\.mzip", ".*\\..*\\.mzip", ".*\\..*\\..*\\.mzip", ".*\\..*\\..*\\..*\\.mzip" }
    )]
    [IntentFilter(
        new[] { "com.bravodex.solsavel.DevList" },
        Categories = new[] { Intent.CategoryDefault }
    )]
    [IntentFilter(
        new[] { "com.bravodex.solsavel.Measure" },
        Categories = new[] { Intent.CategoryDefault }
    )]
    public class AppStartupContainerActivity : BaseActivity<AppStartupContainerViewModel>
    {
        // True from an OnCreate with no saved bundle until OnStart runs; DoFullLaunch and the
        // transfer unzip read it to tell a cold launch from a running app.
        bool _newInstance;
        // The three service fields stay null until their property is first read; each property
        // then resolves the service from the IoC container once and caches it.
        private IAppApiService _appApiService;
        private IFileSystem _fileSystem;
        private IPreferencesService _preferencesService;

        protected override int ActivityLayoutId
        {
            get
            {
                return Resource.Layout.appstartup_container_activity;
            }
        }

        public IAppApiService AppApiService
        {
            get { return _appApiService ?? (_appApiService = Mvx.IoCProvider.Resolve<IAppApiService>()); }
        }

        public IFileSystem FileSystem
        {
            get { return _fileSystem ?? (_fileSystem = Mvx.IoCProvider.Resolve<IFileSystem>()); }
        }

        public IPreferencesService PreferencesService
        {
            get { return _preferencesService ?? (_preferencesService = Mvx.IoCProvider.Resolve<IPreferencesService>()); }
        }

        // Set by the hosted screen; returning true tells OnBackPressed and the dim overlay tap
        // that the press was consumed.
        public Func<bool> BackButtonPressedHandled { get; set; }

        // Raised with true when the keyboard is judged open and false when closed, only on a
        // change of state.
        public Action<bool> KeyboardVisibilityChanged { get; set; }

        private View _keyboardParentView;
        private Rect _keyboardRect = new Rect();
        // Minimum height in dp that the hidden screen area must reach to count as an open
        // keyboard: 100 plus 48 from Lollipop onward, so 148 dp on current devices.
        private int _estimatedKeyboardDP = _defaultKeyboardHeight + (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop ? 48 : 0);
        private const int _defaultKeyboardHeight = 100;
        // Last reported keyboard state, used so ViewTreeObserver_GlobalLayout only fires on a
        // change.
        private bool _keyboardAlreadyOpen;

        // Target alpha of the dim overlay while any modal is open, also used when restoring a
        // saved visible state.
        private float _modalLightsOutVisibleAlpha = 0.75f;
        private View _modalLightsOut;
        // Number of modals currently shown; the overlay fades in at the first and out when it
        // falls back to zero.
        private int _modalStackCount;

        // Intent held by TrackIntent and read back by GetTrackedIntent; ClearTrackedIntent resets
        // it after each dispatch in HandleIntent.
        private Intent _intent;

        // Called from outside the activity; it only acts when the foreground activity is this
        // type, otherwise the call is silently dropped.
        public static void OnShowModal()
        {
            var main = (CrossCurrentActivity.Current.Activity as AppStartupContainerActivity);
            if (main != null)
            {
                main.ModalDidShow();
            }
        }

        public static void OnCloseModal()
        {
            var main = (CrossCurrentActivity.Current.Activity as AppStartupContainerActivity);
            if (main != null)
            {
                main.ModalDidClose();
            }
        }

        // The base call sets up the layout and view model, so views are only looked up after it.
        // All setup below runs only on a fresh start; a recreated activity (non-null bundle) skips
        // theme, intent handling and keyboard view lookup.
        protected override void OnCreate(Bundle bundle)
        {
            Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"OnCreate(): Intent? {this.Intent != null}");
            Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"OnCreate(): Bundle? {bundle != null}");
            Logger.Singleton.Flush();
            base.OnCreate(bundle);
            if (this.Intent != null)
            {
                TrackIntent(this.Intent);
            }
            if (bundle == null)
            {
                _newInstance = true;
                // Maps the stored theme choice to an AppCompat night mode; any value other than
                // light or dark follows the system.
                var appThemePref = AppDeviceSettings.Theme;
                int themePref = -1;
                switch (appThemePref)
                {
                    case AppDeviceSettings.ThemeLight:
                        themePref = AppCompatDelegate.ModeNightNo;
                        break;
                    case AppDeviceSettings.ThemeDark:
                        themePref = AppCompatDelegate.ModeNightYes;
                        break;
                    default:
                        themePref = AppCompatDelegate.ModeNightFollowSystem;
                        break;
                }

                // Only applies the mode when it differs, since setting local night mode can
                // recreate the activity.
                if (this.Delegate.LocalNightMode != themePref)
                {
                    Logger.Singleton.Info(nameof(AppStartupContainerActivity), "OnCreate(): Setting LocalNightMode");
                    this.Delegate.SetLocalNightMode(themePref);
                }

                _modalLightsOut = FindViewById(Resource.Id.appstartup_container_modallightsout);
                // Inflates a set of layouts up front before any intent is handled.
                this.HelpOutJIT();

                // A tracked intent takes priority over the launch intent; only one of them is
                // handled.
                Intent intent = GetTrackedIntent();
                if (intent != null) 
                {
                    Logger.Singleton.Info(nameof(AppStartupContainerActivity), "Handling tracked intent");
                    HandleIntent(intent);
                } 
                else if (this.Intent != null) 
                {
                    Logger.Singleton.Info(nameof(AppStartupContainerActivity), "Received Intent while app is InActive");
                    Logger.Singleton.Flush();
                    HandleIntent(this.Intent);
                }
                // The first child of the fragment container becomes the view whose layout changes
                // drive keyboard detection; if the container is empty at this point, detection
                // stays off.
                var keyboardParentHost = FindViewById(Resource.Id.appstartup_fragment_container) as ViewGroup;
                if (keyboardParentHost != null && keyboardParentHost.ChildCount > 0)
                {
                    _keyboardParentView = keyboardParentHost.GetChildAt(0);
                }
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Saves whether the dim overlay is showing and how many modals are stacked, so
            // OnRestoreInstanceState can bring both back after recreation.
            outState.PutBoolean("modal_visible", _modalLightsOut?.Visibility == ViewStates.Visible);
            outState.PutInt("modal_count", _modalStackCount);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            // When the overlay was visible it is shown at full dim alpha with no fade, and only if
            // the overlay view has already been found.
            var modalVisible = savedInstanceState.GetBoolean("modal_visible", false);
            if (modalVisible && _modalLightsOut != null)
            {
                _modalLightsOut.Visibility = ViewStates.Visible;
                _modalLightsOut.Alpha = _modalLightsOutVisibleAlpha;
            }
            _modalStackCount = savedInstanceState.GetInt("modal_count", 0);
        }

        public override void OnBackPressed()
        {
            // With no handler set, the press goes to the default back behaviour.
            bool handled = BackButtonPressedHandled?.Invoke() ?? false;
            if (handled)
            {
                // Do nothing because we've handled this.
                return;
            }
            base.OnBackPressed();
        }

        protected override void OnStop()
        {
            base.OnStop();
            // Writes buffered log entries whenever the activity leaves the foreground, so they
            // persist if the process is then killed.
            Logger.Singleton.Flush();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // From here on the activity counts as already running, so later intents do not trigger
            // a cold launch navigation.
            _newInstance = false;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The overlay is looked up here as well because OnCreate only finds it on a fresh
            // start.
            if (_modalLightsOut == null)
            {
                _modalLightsOut = FindViewById(Resource.Id.appstartup_container_modallightsout);
            }
            // Handlers are attached in OnResume and removed in OnPause; keeping the pair balanced
            // stops a handler from being attached twice across resume cycles.
            _modalLightsOut.Click += ModalLightsOutClicked;
            if (_keyboardParentView != null )
            {
                _keyboardParentView.ViewTreeObserver.GlobalLayout += ViewTreeObserver_GlobalLayout;
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (_modalLightsOut != null)
            {
                _modalLightsOut.Click -= ModalLightsOutClicked;
            }
            if (_keyboardParentView != null )
            {
                _keyboardParentView.ViewTreeObserver.GlobalLayout -= ViewTreeObserver_GlobalLayout;
            }
        }

        #region Modal Control

        // Only the first modal in a stack starts the fade-in; for example, two modals opened in a
        // row leave the count at 2 with one animation.
        protected void ModalDidShow()
        {
            if (_modalStackCount == 0)
            {
                AnimateModalLightsOut(true);
            }
            _modalStackCount++;
        }

        // Closing below zero clamps the count to 0; any close that leaves the count at zero or
        // below starts the fade-out.
        protected void ModalDidClose()
        {
            _modalStackCount--;
            if (_modalStackCount <= 0)
            {
                _modalStackCount = 0;
                AnimateModalLightsOut(false);
            }
        }

        // Tapping the dim area acts like a back press routed to the hosted screen; the handled
        // result is ignored here.
        void ModalLightsOutClicked(object sender, System.EventArgs e)
        {
            BackButtonPressedHandled?.Invoke();
        }

        void AnimateModalLightsOut(bool enter)
        {
            // Duration in milliseconds comes from an integer resource shared with the modal
            // dialogue animation.
            var length = Application.Context.Resources.GetInteger(Resource.Integer.modal_dialogue_animation_duration);

            if (_modalLightsOut != null)
            {
                // On entry the overlay is made visible at alpha 0 before animating so the fade
                // starts from transparent; it becomes clickable at once to catch taps behind the
                // modal.
                if (enter)
                {
                    _modalLightsOut.Visibility = ViewStates.Visible;
                    _modalLightsOut.Alpha = 0f;

                    _modalLightsOut.Clickable = true;
                }
                else
                {
                    // On exit taps stop being caught immediately, while the view stays visible
                    // until the fade finishes.
                    _modalLightsOut.Clickable = false;
                }

                _modalLightsOut.Animate()

                .Alpha(enter ? _modalLightsOutVisibleAlpha : 0f)

                .SetInterpolator(new Android.Views.Animations.AccelerateDecelerateInterpolator())
                .SetDuration(length)

                .WithEndAction(
                    new Java.Lang.Runnable(() =>
                    {
                        // Hiding happens only in the end action so the fade-out is seen; entry
                        // leaves the view visible.
                        if (!enter)
                        {
                            _modalLightsOut.Visibility = ViewStates.Gone;
                        }
                    }));
            }
        }

        #endregion

        // Reached when the single-task activity is already running. The new intent replaces Intent
        // so later reads see it, then goes through the same dispatch as a cold start.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"Received Intent while app is Active");
            TrackIntent(intent);
            this.Intent = intent;
            HandleIntent(intent);
        }

        // Replaces _intent only when the currently held intent has a non-blank data string;
        // otherwise _intent keeps its present value.
        private void TrackIntent(Intent intent)
        {
            if (!string.IsNullOrWhiteSpace(_intent?.DataString))
            {
                Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"Previous intent: {_intent?.DataString}");
                Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"Tracking intent: {intent.DataString}");
                _intent = intent;
            }
        }

        // Returns the held intent without clearing it; ClearTrackedIntent is called separately
        // once HandleIntent has dispatched.
        private Intent GetTrackedIntent()
        {
            if (_intent != null)
            {
                Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"Getting tracked intent: {_intent.DataString}");
                return _intent;
            }
            Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"No tracked intent to handle.");
            return null;
        }

        private void ClearTrackedIntent()
        {
            _intent = null;
            Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"Tracked intent cleared.");
            Logger.Singleton.Flush();
        }


        // Declared async void, so OnCreate and OnNewIntent do not wait for it and continue once
        // the first await yields. An intent with no action does nothing, not even the startup
        // navigation.
        private async void HandleIntent(Intent intent)
        {
            Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"Handling intent: {intent.DataString}");
            Logger.Singleton.Flush();
            if (intent?.Action == null)
            {
                return;
            }

            Logger.Singleton.Trace(nameof(AppStartupContainerActivity), "**** Received Action " + intent.Action);

            Logger.Singleton.Trace(nameof(AppStartupContainerActivity), $"**** Received Data {intent.Data}");
            Logger.Singleton.Trace(nameof(AppStartupContainerActivity), $"**** Received Flags {intent.Flags}");
            Logger.Singleton.Flush();

            // Starts true and each handled branch turns it off, so the final DoFullLaunch
            // navigates only when no branch already did, or chose not to.
            bool requiresFullLaunch = true;

            //Incase intent flag used to restart
            if (((int)(intent?.Flags) & (int)ActivityFlags.LaunchedFromHistory) == 0)
            {
                // Dispatch is skipped entirely for intents replayed from recents, which then fall
                // through to a plain launch. Within it the branches are tried in order and only
                // the first match runs.
                if (
                    intent?.Data != null &&
                    intent?.Data.Path?.ToLower()?.EndsWith("transfer.bravodexfile") == true
                )
                {
                    Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"Handling zip intent: {intent.DataString}");
                    Logger.Singleton.Flush();
                    // A transfer opened on a cold start shows the startup screen first, then
                    // unzips the transfer.
                    if (_newInstance)
                    {
                        Logger.Singleton.Trace(nameof(AppStartupContainerActivity), "Showing AppStartupViewModel as we've launched clean");

                        var navigationService2 = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
                        await navigationService2.Navigate<AppStartupViewModel>();
                    }
                    await HandleZIPIntent(intent, true);
                    requiresFullLaunch = false;
                }
                else if (intent?.Action == Intent.ActionView && intent?.Data != null)
                {
                    Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"Handling single file intent: {intent.DataString}");
                    Logger.Singleton.Flush();
                    // Shows the startup screen on a cold start before importing, since
                    // requiresFullLaunch is still true here.
                    await DoFullLaunch(requiresFullLaunch);
                    await HandleImportFilesIntent(intent);
                    requiresFullLaunch = false;
                }
                else if (intent?.Action?.Equals("com.bravodex.solsavel.DevList", StringComparison.InvariantCultureIgnoreCase) == true)
                {
                    // The device list and measurement branches never navigate; they return a
                    // result to the calling app and finish the activity.
                    HandleDevListIntent(intent);
                    requiresFullLaunch = false;
                }
                else if (intent?.Action?.Equals("com.bravodex.solsavel.Measure", StringComparison.InvariantCultureIgnoreCase) == true)
                {
                    await HandleMeasureIntent(intent);
                    requiresFullLaunch = false;
                }

                // After any dispatch attempt, even with no matching branch, the tracked intent is
                // cleared and both the handled intent and Intent are disposed and released, so the
                // same intent is not processed again.
                ClearTrackedIntent();

                intent?.Dispose();
                this.Intent?.Dispose();
                this.Intent = null;
            }

            await DoFullLaunch(requiresFullLaunch);
        }

        // Navigates to AppStartupViewModel only when both the activity was created fresh and the
        // caller asks for it; otherwise it does nothing.
        private async Task DoFullLaunch(bool requiresFullLaunch) 
        {
            if (_newInstance)
            {
                if (requiresFullLaunch)
                {
                    Logger.Singleton.Trace(nameof(AppStartupContainerActivity), "Showing AppStartupViewModel as we've launched clean");

                    var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
                    await navigationService.Navigate<AppStartupViewModel>();
                }
            }
        }

        private async Task HandleImportFilesIntent(Intent intent)
        {
            FileInfo info = new FileInfo(intent.DataString);
            var ext = info.Extension;
            if (ext == ".mfile") 
            {
                Logger.Singleton.Info(nameof(AppStartupContainerActivity), $".mfile extension found.");
                Logger.Singleton.Flush();
                await ImportMFile(intent.Data);
            } 
            else if (ext == ".mzip") 
            {
                Logger.Singleton.Info(nameof(AppStartupContainerActivity), $".mzip extension found.");
                Logger.Singleton.Flush();
                await HandleZIPIntent(intent, false);
            } 
            else 
            {
                // Unknown extensions are tried as an archive first; HandleZIPIntent returns false
                // only when the archive fails to unzip, and then the content is imported as a
                // single file.
                Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"Unable to determine file extension. Attempting to open as .mzip...");
                Logger.Singleton.Flush();
                if (await HandleZIPIntent(intent, false) == false) 
                {
                    Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"Unable to open .mzip. Opening as .mfile...");
                    Logger.Singleton.Flush();
                    await ImportMFile(intent.Data);
                    Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"Opened as .mfile.");
                    Logger.Singleton.Flush();
                }
            }
        }

        private async Task ImportMFile(Android.Net.Uri data)
        {
            // Reads the content through the content resolver, so both file and content URIs work;
            // the stream is disposed after the import completes.
            using var stream = ContentResolver.OpenInputStream(data);
            await ImportFile(stream, false);
        }

        // Copies the incoming content to a temporary file before unzipping. It returns false only
        // when an archive fails to unzip, and true in every other case, including a cancelled
        // restore.
        private async Task<bool> HandleZIPIntent(Intent intent, bool isTransfer)
        {
            // Reading FileSystem here also fills _fileSystem, which the archive branch below uses
            // directly.
            var cache = new DirectoryInfo(System.IO.Path.Combine(FileSystem.CachePath, "Temp"));
            if (!cache.Exists) 
            {
                cache.Create();
            }

            // Transfers and archives use different fixed names in the same Temp folder; a file
            // left from a previous run is overwritten by FileMode.Create.
            string tempZipFileDestination = System.IO.Path.Combine(
                cache.FullName,
                isTransfer ? "Transfer.bravodexfile" : "tempZipFile.mzip"
            );

            using (var input = new FileStream(tempZipFileDestination, FileMode.Create))
            {
                using (var stream = ContentResolver.OpenInputStream(intent.Data))
                {
                    stream.CopyTo(input);
                };
            }

            // Can be null in case of Activity Lifecycle problems/timing
            var transferService = Mvx.IoCProvider.Resolve<ITransferService>();
            if (transferService != null)
            {
                if (isTransfer)
                {
                    // The second argument is true when the app was already running, false on a
                    // cold launch.
                    await transferService.UnzipTransfer(tempZipFileDestination, !_newInstance);
                }
                else
                {
                    var unzippedResult = transferService.UnzipMZIPFile(tempZipFileDestination);
                    if (!unzippedResult)
                    {
                        return false;
                    }

                    // The whole Temp folder, including the copied archive, is removed once the
                    // archive is unzipped; the extracted files are then read from ZIPCachePath.
                    cache.Delete(true);

                    DirectoryInfo zipCache = new DirectoryInfo(_fileSystem.ZIPCachePath);
                    var allFiles = zipCache.GetFiles();
                    // A settings file in the archive triggers the restore prompt; without one only
                    // the file import runs.
                    FileInfo configFile = allFiles.FirstOrDefault((x) => { return x.Extension == ".mCfg"; });
                    // Three states carry the user's choice: true restores settings and files,
                    // false imports files only, null cancels and skips the import.
                    bool? shouldRestore = false;
                    if (configFile != null)
                    {
                        await Task.Yield();
                        var dialogService = Mvx.IoCProvider.Resolve<IDialogService>();
                        await dialogService.ShowOptionsAsync(
                            Localisation.App_Device_Restore_Warning_Title,
                            Localisation.App_Device_Restore_Warning_Message,
                            (Localisation.App_Device_Restore_All, () => 
                            { 
                                shouldRestore = true;
                                return Task.CompletedTask;
                            }),
                            actionTwo: (
                                Localisation.App_Device_Restore_Files,
                                () =>
                                {
                                    shouldRestore = false;
                                    return Task.CompletedTask;
                                }
                            ),
                            actionThree: (
                                Localisation.App_Device_Restore_Cancel,
                                () =>
                                {
                                    shouldRestore = null;
                                    return Task.CompletedTask;
                                }
                            )
                        );
                    }
                    else 
                    {
                        shouldRestore = false;
                    }

                    if (shouldRestore.HasValue)
                    {
                        if (shouldRestore == true)
                        {
                            // Before loading the archived preferences, settings are reset to
                            // defaults with false passed, then the theme is reapplied from the
                            // newly loaded value.
                            if (configFile != null)
                            {
                                var accSettingsVm = MvxSingleton<IMvxIoCProvider>.Instance.IoCConstruct<AccountAndDeviceManagementViewModel>();
                                accSettingsVm.OnResetDefaultSettings(false);

                                await PreferencesService.Load(configFile.FullName, false);

                                SetTheme();
                            }
                        }

                        // The flag is raised around the loop so the transfer service can tell each
                        // import is part of a batch; it is lowered after the last file.
                        transferService.ImportingMultiple = true;

                        var fileService = Mvx.IoCProvider.Resolve<IFileService>();
                        await fileService.Initialize();

                        // Only extracted files with the exact ".mfile" extension are imported,
                        // each through its own stream, one after another.
                        foreach (var fm in allFiles.Where((x) => { return x.Extension == ".mfile"; }))
                        {
                            using var stream = new FileStream(fm.FullName, FileMode.Open);
                            await ImportFile(stream, true);
                        }

                        transferService.ImportingMultiple = false;
                    }
                }
            }

            return true;
        }

        // Reads the whole stream into memory and hands the bytes to the transfer service; empty
        // content is ignored. The import call always receives true as its second argument.
        private async Task ImportFile(Stream fileStream, bool showViewModel = false)
        {
            // Length is only logged for seekable streams, because reading Length on a content
            // stream that cannot seek would throw.
            Logger.Singleton.Info(nameof(AppStartupContainerActivity), $"Importing from filestream of length: {(fileStream.CanSeek ? fileStream.Length.ToString() : "unknown")}...");

            byte[] result = null;
            using (MemoryStream ms = new MemoryStream())
            {
                fileStream.CopyTo(ms);
                result = ms.ToArray();
            }

            if (result != null && result.Length > 0)
            {
                ITransferService tranferService = Mvx.IoCProvider.Resolve<ITransferService>();
                if (tranferService != null)
                {
                    await tranferService.HandleSingleFileImport(result, true);
                }
            }
        }

        // Same mapping as in OnCreate, but the mode is always set, even if unchanged.
        private void SetTheme()
        {
            var appThemePref = AppDeviceSettings.Theme;
            switch (appThemePref)
            {
                case AppDeviceSettings.ThemeLight:
                    this.Delegate.SetLocalNightMode(AppCompatDelegate.ModeNightNo);
                    break;
                case AppDeviceSettings.ThemeDark:
                    this.Delegate.SetLocalNightMode(AppCompatDelegate.ModeNightYes);
                    break;
                default:
                    this.Delegate.SetLocalNightMode(AppCompatDelegate.ModeNightFollowSystem);
                    break;
            }
        }

        // Answers the device list request in place: the "Devices" JSON is returned as the
        // "DevList" string extra with an OK result; a response without it is reported through
        // HandleErrorIntent.
        private void HandleDevListIntent(Intent intent)
        {
            JObject result = AppApiService.GetDevicesResponse();
            JToken value = result.GetValue("Devices");
            if (value != null)
            {
                intent.PutExtra("DevList", value.ToString());
                SetResult(Result.Ok, intent);
                Finish();
            }
            else
            {
                HandleErrorIntent(intent, result);
            }
        }

        // Runs the request on a thread pool thread. mode, device and AppName are always sent, even
        // when their extras are missing and so null.
        private async Task HandleMeasureIntent(Intent intent)
        {
            await Task.Run(async () =>
            {
                string mode = intent.GetStringExtra("Mode");
                string device = intent.GetStringExtra("Device");
                string appName = intent.GetStringExtra("AppName");
                string eCSV = intent.GetStringExtra("eCSV");
                

                var parameters = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "mode", mode },
                    { "device", device },
                    { "AppName", appName },
                    
                };
                // Optional extras are sent only when present, each converted to a string; booleans
                // become "True" or "False" and squareup defaults to 0 if stored under another
                // type.
                if (intent.HasExtra("eCSV"))
                {
                    parameters.Add("ecsv", (intent.GetBooleanExtra("eCSV", false)).ToString());
                }
                if (intent.HasExtra("squareup"))
                {
                    parameters.Add("squareup", (intent.GetIntExtra("squareup", 0)).ToString());
                }
                if (intent.HasExtra("pathtype"))
                {
                    parameters.Add("pathtype", intent.GetStringExtra("pathtype"));
                }
                if (intent.HasExtra("autostart"))
                {
                    parameters.Add("autostart", intent.GetStringExtra("autostart"));
                }
                if (intent.HasExtra("ignore"))
                {
                    parameters.Add("ignore", (intent.GetBooleanExtra("ignore", false)).ToString());
                }
                if (intent.HasExtra("clear"))
                {
                    parameters.Add("clear", (intent.GetBooleanExtra("clear", false)).ToString());
                }
                if (intent.HasExtra("projmode"))
                {
                    parameters.Add("projmode", intent.GetStringExtra("projmode"));
                }

                JObject result = await AppApiService.GetMeasurementResponse(parameters);
                JToken value;
                // Success requires a "Status" value of exactly "OK", case sensitive; the full
                // response JSON is then returned in the "Measurement" extra.
                if (((value = result.GetValue("Status")) != null) && value.ToString()?.Equals("OK") == true)
                {
                    intent.PutExtra("Measurement", result.ToString());
                    SetResult(Result.Ok, intent);
                    Finish();
                }
                else
                {
                    HandleErrorIntent(intent, result);
                }
            });
        }

        // Returns a cancelled result whose "Error" extra holds the response status or "Unknown
        // error", and whose "ErrorCode" holds the response code or 200 when absent, then closes
        // the activity.
        private void HandleErrorIntent(Intent intent, JObject result)
        {
            JToken value;
            if ((value = result.GetValue("Status")) != null)
            {
                intent.PutExtra("Error", value.ToString());
            }
            else
            {
                intent.PutExtra("Error", "Unknown error");
            }
            if ((value = result.GetValue("ErrorCode")) != null)
            {
                intent.PutExtra("ErrorCode", value.ToObject<int>());
            }
            else
            {
                intent.PutExtra("ErrorCode", 200);
            }
            SetResult(Result.Canceled, intent);
            Finish();
        }

        public void OnVisibilityChanged(bool visible)
        {
            KeyboardVisibilityChanged?.Invoke(visible);
        }

        // Compares the root view height with the visible window frame. For example, at a density
        // of 3 the 148 dp threshold is 444 px; a 2400 px root with a 1500 px visible frame gives a
        // difference of 900, so the keyboard counts as open.
        void ViewTreeObserver_GlobalLayout(object sender, System.EventArgs e)
        {
            if (_keyboardParentView == null)
                return;

            var keyboardWidth = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, _estimatedKeyboardDP, _keyboardParentView.Resources.DisplayMetrics);

            _keyboardParentView.GetWindowVisibleDisplayFrame(_keyboardRect);

            var heightDiff = _keyboardParentView.RootView.Height - (_keyboardRect.Bottom - _keyboardRect.Top);
            bool isAboveMinimumHeight = heightDiff >= keyboardWidth;
            // Skips repeated layouts with the same state, so listeners only hear about changes.
            if (isAboveMinimumHeight == _keyboardAlreadyOpen)
                return;

            _keyboardAlreadyOpen = isAboveMinimumHeight;
            OnVisibilityChanged(isAboveMinimumHeight);
        }

        // Each listed layout is inflated once with no parent and disposed straight away, so none
        // of them is ever shown.
        private void HelpOutJIT()
        {
            int[] layoutsByMarkupFile = new int[] {
                Resource.Layout.settings_page_toggle_selection_cell,
                Resource.Layout.measurementdetails_lidarlistheader,
                Resource.Layout.measurementdetails_lidarlistitem,
                Resource.Layout.measurementdetails_lidarlistitem_dropdownstyle,
                Resource.Layout.settings_page_account_and_device_management_pinnedduration_selection_view,
                Resource.Layout.settings_page_measurement_duration_selection_cell,
                Resource.Layout.settings_page_dialog_selection_cell,
                Resource.Layout.settings_page_zoom_selection_cell,
                Resource.Layout.settings_page_theme_selection_cell,
                Resource.Layout.settings_page_theme_selection_preview,
                Resource.Layout.settings_page_font_selection_cell,
                Resource.Layout.settings_page_language_selection_cell,
                Resource.Layout.settings_page_switch_selection_view,
                Resource.Layout.settings_page_location_services_selection_cell,
                Resource.Layout.settings_page_location_services_state,
                Resource.Layout.settings_page_location_services_item,
                Resource.Layout.settings_page_temperature_selection_cell,
                Resource.Layout.settings_page_unit_selection_cell
            };

            using (var inflater = LayoutInflater.From(Application.Context))
            {
                foreach (var view in layoutsByMarkupFile)
                {
                    var elementView = inflater.Inflate(view, null);
                    elementView.Dispose();
                    elementView = null;
                }
            }

            SettingsIconToDrawableConverter converter = new SettingsIconToDrawableConverter();
        }
    }
}

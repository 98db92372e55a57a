/*
 * Runs the view model's startup command once per logical fragment life. A flag is set before the
 * command runs, saved into the instance-state bundle, and restored in OnCreate. Because of this,
 * recreating the fragment, for example after rotation or a process restore, does not start the
 * command again. Before starting, it also logs the configured SQLite folder string.
 */
namespace SolsaVel.Droid.Views.AppStartup
{
    using System;
    using Android.OS;
    using Android.Views;
    using SolsaVel.Core.Logging;
    using SolsaVel.Core.ViewModels.AppStartup;
    using SolsaVel.Droid.Presenter;

    [BravodexFragmentPresentation(ClearBackStack = true)]
    public class AppStartupFragment : BaseFragment<AppStartupViewModel>
    {
        const string KEY_STARTUP_RUN = "key_startup_run";

        bool _hasLaunchedStartup;

        protected override int FragmentLayoutId => Resource.Layout.fragment_app_startup;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (savedInstanceState != null)
            {
                _hasLaunchedStartup = savedInstanceState.GetBoolean(KEY_STARTUP_RUN);
            }

            // On first creation savedInstanceState is null, so the flag stays false and startup
            // runs.
            if (!_hasLaunchedStartup)
            {
                var dpFolder = Resources.GetString(Resource.String.dp_sqlite_folder);
                Logger.Singleton.Info(nameof(AppStartupFragment), $"DP Folder: {dpFolder}");

                _hasLaunchedStartup = true;
                // The flag is already set even when no view model or command is bound, so in that
                // case startup is skipped for good.
                ViewModel?.StartupCommand?.Execute();
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutBoolean(KEY_STARTUP_RUN, _hasLaunchedStartup);
        }
    }
}

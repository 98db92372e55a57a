// Stand-in for MvvmCross setup (MvvmCross.Core.MvxSetup) and its log host (MvvmCross.Logging).
using Microsoft.Extensions.Logging;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Logging
{
    public static class MvxLogHost
    {
        public static ILoggerFactory Factory { get; set; }

        // Null when no factory is set or the factory does not log the category.
        public static ILogger GetLog(string category) => Factory?.CreateLogger(category);
    }
}

namespace MvvmCross.Core
{
    // Order: logging, then the messenger, presenter and navigation service, then the platform's own services
    // (InitializeFirstChance), then the app's Initialize (which registers its services and app start), then
    // InitializeLastChance. The app is started afterwards through IMvxAppStart.StartAsync.
    public abstract class MvxSetup
    {
        public MvxApplication App { get; private set; }

        protected abstract MvxApplication CreateApp();
        protected virtual ILoggerFactory CreateLogFactory() => null;
        protected virtual ILoggerProvider CreateLogProvider() => null;
        protected virtual IMvxViewPresenter CreateViewPresenter() => new MvxViewPresenter();
        protected virtual void InitializeFirstChance(IMvxIoCProvider iocProvider) { }
        protected virtual void InitializeLastChance(IMvxIoCProvider iocProvider) { }

        public virtual void Initialize()
        {
            var ioc = MvxIoCProvider.Initialize();
            var logFactory = CreateLogFactory();
            var logProvider = CreateLogProvider();
            if (logProvider != null) logFactory?.AddProvider(logProvider);
            MvxLogHost.Factory = logFactory;

            ioc.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            var presenter = CreateViewPresenter();
            ioc.RegisterSingleton(presenter);
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(presenter));
            InitializeFirstChance(ioc);

            App = CreateApp();
            App.Initialize();
            InitializeLastChance(ioc);
        }
    }

    public abstract class MvxSetup<TApplication> : MvxSetup where TApplication : MvxApplication, new()
    {
        protected override MvxApplication CreateApp() => new TApplication();
    }
}
